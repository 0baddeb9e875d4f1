/*
 * Shows queue statistics as a stacked bar inside a filterable monitoring block that links to
 * /Queues. At initialization the widget loads the queue list into the inherited
 * PrimaryParameterList, which is then passed to the block. On each parameter set it fetches
 * statistics for the inherited Period and the selected primary parameter. Filter changes from the
 * block go through the ParametersChanged callback to OnWidgetParametersChangedAsync, inherited
 * from WidgetComponentBase.
 */
using EVVIVIO.Master.Common.Services.Abstractions.BlazorWidgetServices;
using EVVIVIO.Master.Common.ViewModels.BlazorComponents;
using EVVIVIO.Master.Common.Models.BlazorModels;
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Master.Pages.MonitoringComponents;
using Master.Pages.MonitoringModels;
using Master.Shared;

namespace Master.Pages.MonitoringWidgets
{
    public class DataQueuesStripeWidget : WidgetComponentBase
    {
        [Inject]
        private IDataWidgetService DataWidgetService { get; set; }
        
        [Inject]
        private IFileVersionProvider FileVersionProvider { get; set; }

        private IEnumerable<MonitoringDataItem> QueuesData { get; set; }
        
        protected override async Task OnInitializedAsync()
        {
            DataWidgetService.Localizer = Localizer;
            // The list is assigned before base.OnInitializedAsync runs, so it is already set when
            // the base initialization executes.
            PrimaryParameterList = await DataWidgetService.GetQueuesListAsync(Cts.Token);
            await base.OnInitializedAsync();
        }

        protected override async Task OnParametersSetAsync()
        {
            // Unless both Period and Parameters are set, nothing is fetched and QueuesData keeps
            // its earlier value, which is null before the first fetch.
            if (Period != null && Parameters != null)
            {
                var queuesStatData = await DataWidgetService.GetQueuesStatDataAsync(Period, Parameters.PrimaryParameter, Cts.Token)
                    .ConfigureAwait(false);
                QueuesData = queuesStatData;
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MonitoringBlock>(0);
            builder.AddComponentParameter(1, "Title", (string)Localizer[GetType().Name + "Name"]);
            builder.AddComponentParameter(2, "Link", "/Queues");
            builder.AddComponentParameter(3, "CloseCallback", EventCallback.Factory.Create(this, OnCloseCallbackAsync));
            builder.AddComponentParameter(4, "AddCallback", EventCallback.Factory.Create(this, OnCloneCallbackAsync));
            // The current parameters and the change callback go to the block together, so a
            // selection made there comes back into this widget.
            builder.AddComponentParameter(5, "Parameters", Parameters);
            builder.AddComponentParameter(6, "ParametersChanged",
                EventCallback.Factory.Create<WidgetParameters>(this, OnWidgetParametersChangedAsync));
            builder.AddComponentParameter(7, "PrimaryParameterList", PrimaryParameterList);
            builder.AddComponentParameter(8, "ShowFilters", ShowFilters);
            builder.AddAttribute(9, "ChildContent", (RenderFragment)(contentBuilder =>
            {
                contentBuilder.OpenComponent<StackedBarComponent>(10);
                contentBuilder.AddComponentParameter(11, "Data", QueuesData);
                // Passes the literal MonitoringTotalElements rather than a localized text.
                contentBuilder.AddComponentParameter(12, "TotalElementsLabel", "MonitoringTotalElements");
                contentBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
