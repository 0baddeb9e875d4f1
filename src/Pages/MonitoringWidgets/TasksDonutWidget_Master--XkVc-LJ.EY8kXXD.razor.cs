/*
 * Shows a donut chart of the current task state inside a MonitoringBlock frame. The injected
 * service gets the widget's localizer at initialization. The data is fetched again on every
 * parameter set. The render tree nests a DonutComponent as the block's child content, with filters
 * switched off.
 */
using Master.Pages.MonitoringComponents;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using EVVIVIO.Master.Common.ViewModels.BlazorComponents;

namespace Master.Pages.MonitoringWidgets
{
    public class TasksDonutWidget : WidgetComponentBase
    {
        [Inject] private EVVIVIO.Master.Common.Services.Abstractions.BlazorWidgetServices.ITasksDonutWidgetService TasksWidgetService { get; set; } = null!;
        [Inject] private IFileVersionProvider FileVersionProvider { get; set; } = null!;

        private IEnumerable<MonitoringDataItem> TasksData { get; set; } = null!;

        protected override Task OnInitializedAsync()
        {
            TasksWidgetService.Localizer = Localizer;

            return base.OnInitializedAsync();
        }

        protected override async Task OnParametersSetAsync()
        {
            // The request takes no Period or filter, so it repeats after every parameter update,
            // the first one included.
            TasksData = await TasksWidgetService.GetTasksCurrentStateDataAsync(Cts.Token).ConfigureAwait(false);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MonitoringBlock>(0);
            // The key is built from the runtime type name and resolves to "TasksDonutWidgetName".
            builder.AddComponentParameter(1, "Title", (string)Localizer[GetType().Name + "Name"]);
            builder.AddComponentParameter(2, "Link", "/WorkDefinitions");
            builder.AddComponentParameter(3, "CloseCallback", EventCallback.Factory.Create(this, OnCloseCallbackAsync));
            builder.AddComponentParameter(4, "AddCallback", EventCallback.Factory.Create(this, OnCloneCallbackAsync));
            // Filters are forced off, and the block gets no Parameters or PrimaryParameterList.
            builder.AddComponentParameter(5, "ShowFilters", false);
            // The lambda reads TasksData at render time, so it uses the most recent load.
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<DonutComponent>(7);
                content.AddComponentParameter(8, "Data", TasksData);
                content.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
