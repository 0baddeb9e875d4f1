/*
 * Shows a stacked-bar monitoring widget of finished-task statistics inside a MonitoringBlock
 * frame. At initialization the widget hands its localizer to the injected service, loads the list
 * behind the primary-parameter filter, and then continues with the base initialization. Each time
 * parameters are set, the statistics are requested again for the current Period and primary
 * parameter. BuildRenderTree nests them in a StackedBarComponent as the block's child content.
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
    public class FinishedTasksStripeWidget : WidgetComponentBase
    {
        [Inject] private IFinishedTasksStripeWidgetService TasksWidgetService { get; set; } = null!;
        [Inject] private IFileVersionProvider FileVersionProvider { get; set; } = null!;

        private IEnumerable<MonitoringDataItem> FinishedTasksStatData { get; set; } = null!;

        protected override async Task OnInitializedAsync()
        {
            // The localizer is assigned first, so it is already on the service when
            // GetTaskListAsync is called below.
            TasksWidgetService.Localizer = Localizer;

            // Fetched once per component instance, because OnInitializedAsync runs only once. The
            // list feeds the block's primary-parameter filter and is awaited before the base
            // initialization runs.
            PrimaryParameterList = await TasksWidgetService.GetTaskListAsync(Cts.Token);

            await base.OnInitializedAsync();
        }

        protected override async Task OnParametersSetAsync()
        {
            // When Period or Parameters is null, no request is made and the previous statistics
            // stay. Before the first successful load, the chart receives null as Data.
            if (Period != null && Parameters != null)
            {
                FinishedTasksStatData = await TasksWidgetService
                                              .GetFinishedTasksStatDataAsync(Period, Parameters.PrimaryParameter, Cts.Token)
                                              .ConfigureAwait(false);
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MonitoringBlock>(0);
            // The title key comes from the runtime type name: "FinishedTasksStripeWidget" + "Name"
            // gives "FinishedTasksStripeWidgetName", so a derived class would look up its own key.
            builder.AddComponentParameter(1, "Title", (string)Localizer[GetType().Name + "Name"]);
            builder.AddComponentParameter(2, "Description", (string)Localizer["MonitoringFinishedTasksPeriodSubtitle"]);
            builder.AddComponentParameter(3, "Link", "/WorkItems");
            builder.AddComponentParameter(4, "CloseCallback", EventCallback.Factory.Create(this, OnCloseCallbackAsync));
            builder.AddComponentParameter(5, "AddCallback", EventCallback.Factory.Create(this, OnCloneCallbackAsync));
            builder.AddComponentParameter(6, "Parameters", Parameters);
            builder.AddComponentParameter(7, "ParametersChanged", EventCallback.Factory.Create<WidgetParameters>(this, OnWidgetParametersChangedAsync));
            builder.AddComponentParameter(8, "PrimaryParameterList", PrimaryParameterList);
            builder.AddComponentParameter(9, "ShowFilters", ShowFilters);
            // The lambda reads FinishedTasksStatData when the child content renders, so it shows
            // whatever the latest load stored.
            builder.AddAttribute(10, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<StackedBarComponent>(11);
                content.AddComponentParameter(12, "Data", FinishedTasksStatData);
                content.AddComponentParameter(13, "TotalElementsLabel", "MonitoringTotalElements");
                content.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
