/*
 * Shows one small stacked bar for active users with fixed figures: a green item of value 10 out of
 * a total of 20, linked to "/admin". On initialization the component hands its localizer to the
 * injected service. Each time parameters are set it rebuilds the data item. Rendering nests four
 * divs around a SmallStackedBarComponent. Disposal cancels and then disposes the component's own
 * token source.
 */
using System.Threading;
using System.Threading.Tasks;
using Master.Pages.MonitoringComponents;
using Master.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.Extensions.Localization;
using EVVIVIO.Master.Common.Constants;
using EVVIVIO.Master.Common.Services.Abstractions.BlazorWidgetServices;
using EVVIVIO.Master.Common.ViewModels.BlazorComponents;
using System;

namespace Master.Pages.MonitoringWidgets
{
    public class ActiveUsersWidget : ComponentBase, IDisposable
    {
        [Inject]
        private ILicensesWidgetService MonitoringService { get; set; }
        [Inject]
        private IStringLocalizer<SharedResource> Localizer { get; set; }
        [Inject]
        private IFileVersionProvider FileVersionProvider { get; set; }

        /// <summary>
        /// Owned by this component alone; Dispose(bool) both cancels and releases it, so nothing
        /// may use it after disposal.
        /// </summary>
        private readonly CancellationTokenSource _cts = new();

        private MonitoringDataItem UsersActiveData { get; set; }
        private int UsersTotalCount { get; set;  } = 20;
        protected override Task OnInitializedAsync()
        {
            // Runs once, before the first render, so the service has the localizer before anything
            // else calls it.
            MonitoringService.Localizer = Localizer;
            return base.OnInitializedAsync();
        }

        protected override Task OnParametersSetAsync()
        {
            // Rebuilt on every parameter update, so each render gets a fresh item; its Label is
            // passed as the raw text shown, while Title below goes through Localizer.
            UsersActiveData = new MonitoringDataItem()
            {
                Value = 10,
                Color = MonitoringSectorColor.Green,
                Label = "ActiveUsersWidgetDataLabel"
            };
            return Task.CompletedTask;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are fixed literals so Blazor's diff can match frames between
            // renders; each OpenElement needs the matching CloseElement further down.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "col-sm");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "monitoring-double-small-stackedbar");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "row monitoring-double-small-container");
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "col-sm p-2");
            builder.OpenComponent<SmallStackedBarComponent>(8);
            builder.AddComponentParameter(9, "Title", Localizer["ActiveUsersWidgetLabel"].Value);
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
            // With disposing false (the finalizer path) the token source is left alone.
            if (!disposing)
                return;

            // case normal dispose
            _cts.Cancel();
            // Cancel must come before Dispose, because cancelling an already disposed source
            // throws ObjectDisposedException.
            _cts.Dispose();
        }
    }
}
