/*
 * Shows a stacked-bar widget of work-queue statistics inside a MonitoringBlock frame, with the
 * title and link exposed as parameters. Initialization hands the localizer to the injected
 * service, sets the title from a fixed localized key, loads the work-queue list for the primary
 * filter, and then runs the base initialization. Each parameter set reloads the statistics for the
 * current Period, the primary parameter and the legend-link flag. BuildRenderTree nests the
 * statistics in a StackedBarComponent.
 */
using System.Threading.Tasks;
using Master.Pages.MonitoringComponents;
using Master.Pages.MonitoringModels;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using EVVIVIO.Master.Common.Models.BlazorModels;
using EVVIVIO.Master.Common.Services.Abstractions.BlazorWidgetServices;
using EVVIVIO.Master.Common.ViewModels.BlazorComponents;

namespace Master.Pages.MonitoringWidgets
{
    public class TaskQueuesStripeWidget : WidgetComponentBase
    {
        [Inject] private EVVIVIO.Master.Common.Services.Abstractions.BlazorWidgetServices.IWorkQueuesStripeWidgetService WorksWidgetService { get; set; } = null!;
        [Inject] private IFileVersionProvider FileVersionProvider { get; set; } = null!;


        private IEnumerable<MonitoringDataItem> TaskQueuesData { get; set; } = null!;
        /// <summary>
        /// Defaults to the work-queues page, and a parent may point the block elsewhere.
        /// </summary>
        [Parameter] public string Link { get; set; } = "/WorkQueues";
        [Parameter, EditorRequired] public string Title { get; set; } = null!;

        protected override async Task OnInitializedAsync()
        {
            WorksWidgetService.Localizer = Localizer;

            // Uses a fixed key rather than the type name. Because parameters are applied before
            // OnInitializedAsync, this replaces any Title the parent passed at first render.
            Title = Localizer["TaskQueuesStripeWidgetName"];
            // Loaded once, before the base initialization. The result feeds the block's
            // primary-parameter filter.
            PrimaryParameterList = await WorksWidgetService.GetWorkQueueListAsync(Cts.Token);

            await base.OnInitializedAsync();
        }

        protected override async Task OnParametersSetAsync()
        {
            // Unless both Period and Parameters are set, nothing is loaded and the chart keeps its
            // last data, or null before the first load.
            if (Period != null && Parameters != null)
            {
                // Unlike the other stripe widgets, this one also passes
                // Parameters.ShowLinkInLegend to the service along with the period and primary
                // parameter.
                TaskQueuesData = await WorksWidgetService
                                       .GetWorkQueuesStatDataAsync(Period, Parameters.PrimaryParameter, Parameters.ShowLinkInLegend, Cts.Token)
                                       .ConfigureAwait(false);
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MonitoringBlock>(0);
            // Title and Link come from the properties above, not from a fixed key and path.
            builder.AddComponentParameter(1, "Title", Title);
            builder.AddComponentParameter(2, "Link", Link);
            builder.AddComponentParameter(3, "CloseCallback", EventCallback.Factory.Create(this, OnCloseCallbackAsync));
            builder.AddComponentParameter(4, "AddCallback", EventCallback.Factory.Create(this, OnCloneCallbackAsync));
            builder.AddComponentParameter(5, "Parameters", Parameters);
            builder.AddComponentParameter(6, "ParametersChanged", EventCallback.Factory.Create<WidgetParameters>(this, OnWidgetParametersChangedAsync));
            builder.AddComponentParameter(7, "PrimaryParameterList", PrimaryParameterList);
            builder.AddComponentParameter(8, "ShowFilters", ShowFilters);
            builder.AddAttribute(9, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<StackedBarComponent>(10);
                content.AddComponentParameter(11, "Data", TaskQueuesData);
                content.AddComponentParameter(12, "TotalElementsLabel", "MonitoringTotalElements");
                content.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
