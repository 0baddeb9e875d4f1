/*
 * Renders the workflow activity picker with the static HTML renderer, backed by a real Fluxor
 * setup and a state that counts its StateChanged subscribers. The test checks that the count falls
 * back to zero once the renderer is disposed.
 */
using Fluxor;
using Master.Pages.Workflows.Components.ActivityPicker;
using Master.Store.ActivityDefinitionsUseCase;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;

namespace Master.Tests.Pages;

public class ActivityPickerTests
{
    /// <summary>
    /// Returns the path unchanged, so that components which version file paths render without a web
    /// host.
    /// </summary>
    private sealed class PlainFileVersionProvider : IFileVersionProvider
    {
        public string AddFileVersionToPath(Microsoft.AspNetCore.Http.PathString requestPathBase, string path) => path;
    }

    private sealed class CountingState : IState<ActivityDefinitionsCacheState>
    {
        /// <summary>
        /// Goes up with every subscription and down with every removal; the event stores no
        /// handlers, only this count.
        /// </summary>
        public int Handlers;
        public ActivityDefinitionsCacheState Value { get; } = new() { AvailableActivitiesDefinitions = new() };
        public event EventHandler StateChanged { add => Handlers++; remove => Handlers--; }
    }

    /// <summary>
    /// Disposing the picker releases every subscription to the definitions state, Fluxor's own as
    /// well (one left behind ends the server process when it is finalized).
    /// </summary>
    [Fact]
    public async Task DisposedPickerLeavesNoSubscriptionToTheState()
    {
        var state = new CountingState();
        var services = new ServiceCollection()
            .AddFluxor(o => o.ScanAssemblies(typeof(ActivityPickerTests).Assembly))
            .AddLogging().AddLocalization()
            .AddSingleton<IFileVersionProvider, PlainFileVersionProvider>()
            .AddSingleton<IState<ActivityDefinitionsCacheState>>(state)
            .BuildServiceProvider();

        await using (var renderer = new HtmlRenderer(services, NullLoggerFactory.Instance))
        {
            await renderer.Dispatcher.InvokeAsync(() => renderer.RenderComponentAsync<WorkflowActivityPicker>(ParameterView.Empty));
            // Rendering must have subscribed at least once, or the zero checked below would prove
            // nothing.
            Assert.True(state.Handlers > 0);
        }

        // Checked after the renderer, together with the picker it rendered, has been disposed.
        Assert.Equal(0, state.Handlers);
    }
}
