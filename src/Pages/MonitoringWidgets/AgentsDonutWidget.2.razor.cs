/*
 * Shows a donut chart of agents' current states inside a MonitoringBlock that links to "/Agents"
 * and has its filters hidden. The localizer, token source and close and clone handlers come from
 * WidgetComponentBase. Initialization gives the service the localizer, and each parameter update
 * then fetches the chart data with the inherited token. Render output wires the block's close and
 * add actions to the inherited handlers.
 */
using System.Threading.Tasks;
using Master.Pages.MonitoringComponents;
using Master.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.Extensions.Localization;
using EVVIVIO.Master.Common.Services.Abstractions.BlazorWidgetServices;
using EVVIVIO.Master.Common.ViewModels.BlazorComponents;
using System.Collections.Generic;

namespace Master.Pages.MonitoringWidgets
{
    public class AgentsDonutWidget : WidgetComponentBase
    {
        [Inject]
        private IAgentsWidgetService AgentsWidgetService { get; set; }
        [Inject]
        private IFileVersionProvider FileVersionProvider { get; set; }

        IEnumerable<MonitoringDataItem> AgentsData { get; set; }

        protected override Task OnInitializedAsync()
        {
            AgentsWidgetService.Localizer = Localizer;
            return base.OnInitializedAsync();
        }

        protected override async Task OnParametersSetAsync()
        {
            // Blazor renders while this await is pending, so the first render may pass a null
            // AgentsData to the donut; the result triggers another render once it completes.
            AgentsData = await AgentsWidgetService.GetAgentsCurrentStateDataAsync(Cts.Token).ConfigureAwait(false);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MonitoringBlock>(0);
            // The resource key comes from the runtime type name, so this class looks up
            // "AgentsDonutWidgetName" and a subclass would look up its own key.
            builder.AddComponentParameter(1, "Title", Localizer[GetType().Name + "Name"].Value);
            builder.AddComponentParameter(2, "Link", "/Agents");
            // Passing this as the receiver makes the component re-render after the callback runs.
            builder.AddComponentParameter(3, "CloseCallback", EventCallback.Factory.Create(this, OnCloseCallbackAsync));
            builder.AddComponentParameter(4, "AddCallback", EventCallback.Factory.Create(this, OnCloneCallbackAsync));
            builder.AddComponentParameter(5, "ShowFilters", false);
            // The donut is the block's child content, so it is rendered inside MonitoringBlock's
            // layout.
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<DonutComponent>(7);
                content.AddComponentParameter(8, "Data", AgentsData);
                content.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
