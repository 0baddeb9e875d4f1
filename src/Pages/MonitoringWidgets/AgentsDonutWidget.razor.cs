/*
 * Shows the current state of agents as a donut chart inside a monitoring block that links to
 * /Agents and takes its title from the type name. Localizer, Cts and the close and clone handlers
 * are inherited from WidgetComponentBase. The service gets the localizer once at initialization.
 * The agent data is fetched again on every parameter set, so the donut may render with null Data
 * until the first fetch completes.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using EVVIVIO.Master.Common.Services.Abstractions.BlazorWidgetServices;
using EVVIVIO.Master.Common.ViewModels.BlazorComponents;
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Master.Pages.MonitoringComponents;
using Master.Shared;

namespace Master.Pages.MonitoringWidgets
{
    public class AgentsDonutWidget : WidgetComponentBase
    {
        [Inject]
        private IAgentsWidgetService AgentsWidgetService { get; set; }
        
        [Inject]
        private IFileVersionProvider FileVersionProvider { get; set; }

        private IEnumerable<MonitoringDataItem> AgentsData { get; set; }
        
        protected override Task OnInitializedAsync()
        {
            AgentsWidgetService.Localizer = Localizer;
            return base.OnInitializedAsync();
        }

        protected override async Task OnParametersSetAsync()
        {
            var agentsCurrentStateData = await AgentsWidgetService.GetAgentsCurrentStateDataAsync(Cts.Token)
                .ConfigureAwait(false);
            AgentsData = agentsCurrentStateData;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MonitoringBlock>(0);
            // The key is the class name plus Name, here AgentsDonutWidgetName, so renaming the
            // class changes the lookup key.
            builder.AddComponentParameter(1, "Title", (string)Localizer[GetType().Name + "Name"]);
            builder.AddComponentParameter(2, "Link", "/Agents");
            builder.AddComponentParameter(3, "CloseCallback", EventCallback.Factory.Create(this, OnCloseCallbackAsync));
            builder.AddComponentParameter(4, "AddCallback", EventCallback.Factory.Create(this, OnCloneCallbackAsync));
            // Filters are switched off for this block, so no parameter list or ParametersChanged
            // callback is passed.
            builder.AddComponentParameter(5, "ShowFilters", false);
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(contentBuilder =>
            {
                contentBuilder.OpenComponent<DonutComponent>(7);
                contentBuilder.AddComponentParameter(8, "Data", AgentsData);
                contentBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
