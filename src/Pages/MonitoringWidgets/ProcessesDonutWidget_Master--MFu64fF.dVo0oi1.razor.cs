/*
 * Shows a donut chart of the current process state inside a MonitoringBlock frame. The injected
 * service gets the widget's localizer at initialization. The data is reloaded on every parameter
 * set. The render tree nests a DonutComponent as the block's child content, with filters switched
 * off.
 */
using Master.Pages.MonitoringComponents;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using EVVIVIO.Master.Common.ViewModels.BlazorComponents;

namespace Master.Pages.MonitoringWidgets
{
    public class ProcessesDonutWidget : WidgetComponentBase
    {
        [Inject] private EVVIVIO.Master.Common.Services.Abstractions.BlazorWidgetServices.IProcessesWidgetService ProcessesWidgetService { get; set; } = null!;
        [Inject] private IFileVersionProvider FileVersionProvider { get; set; } = null!;

        private IEnumerable<MonitoringDataItem> ProcessesData { get; set; } = null!;

        protected override Task OnInitializedAsync()
        {
            ProcessesWidgetService.Localizer = Localizer;

            return base.OnInitializedAsync();
        }

        protected override async Task OnParametersSetAsync()
        {
            // The current-state data depends on no filter, so it is reloaded on every parameter
            // set, the first one included, without checking Period or Parameters.
            ProcessesData = await ProcessesWidgetService.GetProcessesCurrentStateDataAsync(Cts.Token).ConfigureAwait(false);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MonitoringBlock>(0);
            // The key is built from the runtime type name and resolves to
            // "ProcessesDonutWidgetName".
            builder.AddComponentParameter(1, "Title", (string)Localizer[GetType().Name + "Name"]);
            builder.AddComponentParameter(2, "Link", "/WorkflowSchemas");
            builder.AddComponentParameter(3, "CloseCallback", EventCallback.Factory.Create(this, OnCloseCallbackAsync));
            builder.AddComponentParameter(4, "AddCallback", EventCallback.Factory.Create(this, OnCloneCallbackAsync));
            // Filters are forced off, since no Parameters or PrimaryParameterList are handed to
            // the block.
            builder.AddComponentParameter(5, "ShowFilters", false);
            // The lambda reads ProcessesData when the child content renders, so it shows the
            // latest loaded data.
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<DonutComponent>(7);
                content.AddComponentParameter(8, "Data", ProcessesData);
                content.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
