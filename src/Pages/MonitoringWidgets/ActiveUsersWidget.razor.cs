/*
 * Renders one small stacked bar that links to /admin and shows a fixed active-user figure against
 * a fixed total. The data item is rebuilt with the same literal values on every parameter set. The
 * bar's title is localized, while the item's Label is set to a literal string. The component owns
 * a cancellation source, which it cancels and then disposes when the renderer disposes the
 * component.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using EVVIVIO.Master.Common.Constants;
using EVVIVIO.Master.Common.Services.Abstractions.BlazorWidgetServices;
using EVVIVIO.Master.Common.ViewModels.BlazorComponents;
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Master.Pages.MonitoringComponents;
using Master.Shared;

namespace Master.Pages.MonitoringWidgets
{
    public class ActiveUsersWidget : ComponentBase, IDisposable
    {
        private readonly CancellationTokenSource _cts = new();

        [Inject]
        private ILicensesWidgetService MonitoringService { get; set; }
        
        [Inject]
        private IStringLocalizer<SharedResource> Localizer { get; set; }
        
        [Inject]
        private IFileVersionProvider FileVersionProvider { get; set; }

        private MonitoringDataItem UsersActiveData { get; set; }
        private int UsersTotalCount { get; set; } = 20;

        protected override Task OnInitializedAsync()
        {
            // Assigns the component's localizer to the service's Localizer property.
            // OnInitializedAsync runs once, before the first OnParametersSetAsync, so the
            // assignment is in place before any later lifecycle step.
            MonitoringService.Localizer = Localizer;
            return base.OnInitializedAsync();
        }
        
        protected override Task OnParametersSetAsync()
        {
            // A new item is built on each parameter set, so the bar always receives Value 10
            // against UsersTotalCount 20, whatever the parameters are.
            UsersActiveData = new() { Value = 10, Color = MonitoringSectorColor.Green, Label = "ActiveUsersWidgetDataLabel" };
            return Task.CompletedTask;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers 0 to 12 are fixed literals so the renderer's diff can match each
            // frame across renders. The closes must mirror the four element opens and the one
            // component open.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "col-sm");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "monitoring-double-small-stackedbar");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "row monitoring-double-small-container");
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "col-sm p-2");
            builder.OpenComponent<SmallStackedBarComponent>(8);
            builder.AddComponentParameter(9, "Title", (string)Localizer["ActiveUsersWidgetLabel"]);
            builder.AddComponentParameter(10, "Link", "/admin");
            builder.AddComponentParameter(11, "DataItem", UsersActiveData);
            builder.AddComponentParameter(12, "TotalCount", UsersTotalCount);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // With disposing false no managed cleanup is done, so the source is left alone.
            if (!disposing)
                return; 
            // Cancel comes before Dispose because cancelling a source that is already disposed
            // throws ObjectDisposedException.
            _cts.Cancel();
            _cts.Dispose();
        }
    }
}
