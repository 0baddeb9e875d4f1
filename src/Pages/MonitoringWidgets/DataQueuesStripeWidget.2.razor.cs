/*
 * Shows queue statistics as a stacked bar inside a MonitoringBlock whose filters let the user pick
 * a queue. At initialization the queue list is loaded into the inherited PrimaryParameterList, and
 * only then does base initialization run. Each parameter update reloads the statistics for the
 * chosen period and primary parameter. Filter changes coming from the block go to the inherited
 * OnWidgetParametersChangedAsync handler.
 */
#nullable disable
using System.Collections.Generic;
using System.Threading.Tasks;
using Master.Pages.MonitoringComponents;
using Master.Pages.MonitoringModels;
using Master.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.Extensions.Localization;
using EVVIVIO.Master.Common.Models.BlazorModels;
using EVVIVIO.Master.Common.Services.Abstractions.BlazorWidgetServices;
using EVVIVIO.Master.Common.ViewModels.BlazorComponents;

namespace Master.Pages.MonitoringWidgets
{
    public class DataQueuesStripeWidget : WidgetComponentBase
    {
        [Inject]
        private IDataWidgetService DataWidgetService { get; set; }
        [Inject]
        private IFileVersionProvider FileVersionProvider { get; set; }

        IEnumerable<MonitoringDataItem> QueuesData { get; set; }

        protected override async Task OnInitializedAsync()
        {
            DataWidgetService.Localizer = Localizer;

            // Awaited before base.OnInitializedAsync, so the list is already assigned when base
            // initialization runs and when the first render reads it.
            PrimaryParameterList = await DataWidgetService.GetQueuesListAsync(Cts.Token);
            await base.OnInitializedAsync();
        }

        protected override async Task OnParametersSetAsync()
        {
            // When Period or Parameters is null no query is made, and QueuesData keeps its last
            // value, which is null if nothing has loaded yet.
            if (Period != null && Parameters != null)
            {
                // The statistics are keyed by the selected period and by the queue chosen as the
                // primary parameter.
                QueuesData = await DataWidgetService.GetQueuesStatDataAsync(Period, Parameters.PrimaryParameter, Cts.Token).ConfigureAwait(false);
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MonitoringBlock>(0);
            builder.AddComponentParameter(1, "Title", Localizer[GetType().Name + "Name"].Value);
            builder.AddComponentParameter(2, "Link", "/Queues");
            builder.AddComponentParameter(3, "CloseCallback", EventCallback.Factory.Create(this, OnCloseCallbackAsync));
            builder.AddComponentParameter(4, "AddCallback", EventCallback.Factory.Create(this, OnCloneCallbackAsync));
            builder.AddComponentParameter(5, "Parameters", Parameters);
            // The block reports new filter values through this callback, and the inherited handler
            // then takes over.
            builder.AddComponentParameter(6, "ParametersChanged",
                EventCallback.Factory.Create<WidgetParameters>(this, (WidgetParameters parameters) => OnWidgetParametersChangedAsync(parameters)));
            builder.AddComponentParameter(7, "PrimaryParameterList", PrimaryParameterList);
            builder.AddComponentParameter(8, "ShowFilters", ShowFilters);
            builder.AddAttribute(9, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<StackedBarComponent>(10);
                content.AddComponentParameter(11, "Data", QueuesData);
                // Passed as the resource key text, not resolved through Localizer here.
                content.AddComponentParameter(12, "TotalElementsLabel", "MonitoringTotalElements");
                content.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
