/*
 * Shows a donut chart of the current licence state inside a MonitoringBlock frame. The injected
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
    public class LicensesDonutWidget : WidgetComponentBase
    {
        [Inject] private EVVIVIO.Master.Common.Services.Abstractions.BlazorWidgetServices.ILicensesWidgetService LicensesWidgetService { get; set; } = null!;
        [Inject] private IFileVersionProvider FileVersionProvider { get; set; } = null!;

        private IEnumerable<MonitoringDataItem> LicensesData { get; set; } = null!;

        protected override Task OnInitializedAsync()
        {
            LicensesWidgetService.Localizer = Localizer;

            return base.OnInitializedAsync();
        }

        protected override async Task OnParametersSetAsync()
        {
            // There is no Period or Parameters check here, because the request takes only the
            // cancellation token. It therefore runs after every parameter update, the first one
            // included.
            LicensesData = await LicensesWidgetService.GetLicensesCurrentStateDataAsync(Cts.Token);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MonitoringBlock>(0);
            // Resolves the key "LicensesDonutWidgetName" from the runtime type name.
            builder.AddComponentParameter(1, "Title", (string)Localizer[GetType().Name + "Name"]);
            builder.AddComponentParameter(2, "Link", "/RobotLicenses");
            builder.AddComponentParameter(3, "CloseCallback", EventCallback.Factory.Create(this, OnCloseCallbackAsync));
            builder.AddComponentParameter(4, "AddCallback", EventCallback.Factory.Create(this, OnCloneCallbackAsync));
            // Filters are forced off instead of using the inherited ShowFilters. Unlike the stripe
            // widgets, this widget gives the block no Parameters or PrimaryParameterList.
            builder.AddComponentParameter(5, "ShowFilters", false);
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<DonutComponent>(7);
                content.AddComponentParameter(8, "Data", LicensesData);
                content.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
