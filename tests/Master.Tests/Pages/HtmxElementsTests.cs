/*
 * Renders an HtmxSelect of access group items to HTML with the static renderer and checks the
 * markup. The select must carry its id, name and class, and start with an option whose value is
 * empty. Only an item with access groups gets a data-access-groups attribute, and the selected
 * item carries the selected flag.
 */
using Master.Pages.Common.Elements;
using Master.ViewModels.Utils;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;

namespace Master.Tests.Pages;

public class HtmxElementsTests
{
    private sealed class PlainFileVersionProvider : IFileVersionProvider
    {
        public string AddFileVersionToPath(Microsoft.AspNetCore.Http.PathString requestPathBase, string path) => path;
    }

    /// <summary>
    /// Each call builds its own container and renderer; rendering runs on the renderer's
    /// dispatcher, and the HTML is read before the renderer is disposed.
    /// </summary>
    private static async Task<string> RenderAsync<T>(Dictionary<string, object> parameters) where T : IComponent
    {
        var services = new ServiceCollection().AddSingleton<IFileVersionProvider, PlainFileVersionProvider>().BuildServiceProvider();
        await using var renderer = new HtmlRenderer(services, NullLoggerFactory.Instance);
        return await renderer.Dispatcher.InvokeAsync(async () =>
            (await renderer.RenderComponentAsync<T>(ParameterView.FromDictionary(parameters))).ToHtmlString());
    }

    [Fact]
    public async Task HtmxSelectPostsItsNameWithAnEmptyChoiceAndTheSelectedAccessGroupItem()
    {
        var html = await RenderAsync<HtmxSelect<AccessGroupSelectListItem>>(new()
        {
            ["SelectId"] = "agentGroupId",
            ["SelectName"] = "AgentGroupId",
            ["Items"] = new List<AccessGroupSelectListItem>
            {
                new() { Value = "1", Text = "First", AccessGroups = "[3]" },
                new() { Value = "2", Text = "Second", Selected = true },
            },
        });

        Assert.Contains("<select id=\"agentGroupId\" class=\"form-control htmx-select\" name=\"AgentGroupId\"><option value></option>", html);
        Assert.Contains("<option value=\"1\" data-access-groups=\"[3]\">First</option>", html);
        // The second item has no AccessGroups, so its option must have no data attribute.
        Assert.Contains("<option value=\"2\" selected>Second</option>", html);
    }
}
