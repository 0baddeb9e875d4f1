/*
 * Code-behind for a chart widget that lists the top tasks for a date period. It reads the client
 * time-zone offset once at initialization. It reloads the five leading tasks from the service
 * whenever parameters are set, colours every chart point violet, and cancels any pending load on
 * disposal.
 */
using DevExpress.Blazor;
using Master.HtmlHelpers;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Options;
using EVVIVIO.Master.BusinessLogic.Services.Extensions;
using EVVIVIO.Master.Common.Constants;
using EVVIVIO.Master.Common.Extensions;
using EVVIVIO.Master.Common.Filters;
using EVVIVIO.Master.Common.Models.BlazorModels;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Services.Abstractions.BlazorWidgetServices;
using EVVIVIO.Master.Common.ViewModels.BlazorComponents;
using System.Linq.Expressions;

namespace Master.Pages.MonitoringWidgets;

public partial class TopTasksWidget : IDisposable
{
    [Inject] private IStringLocalizer<Shared.SharedResource> Localizer { get; set; } = null!;
    [Inject] private IHttpContextAccessor HttpContextAccessor { get; set; } = null!;
    [Inject] private ITopTasksWidgetService TopTasksWidgetService { get; set; } = null!;
    [Parameter] public DatePeriod Period { get; set; }
    internal readonly CancellationTokenSource _cts = new();
    private IEnumerable<TopTasksWidgetModel> ModelData { get; set; } = null!;
    private int _timeZoneOffset;

    protected override Task OnInitializedAsync()
    {
        var requestSettings = HttpContextAccessor.HttpContext?.GetRequestSettings();
        // Without an HTTP context or request settings, the offset falls back to zero.
        _timeZoneOffset = requestSettings?.ClientTimeZoneOffset ?? 0;
        return base.OnInitializedAsync();
    }

    protected override async Task OnParametersSetAsync()
    {
        // Runs on every parameter set, so a new Period triggers a fresh query, and the shared
        // token lets Dispose abort it.
        ModelData = await TopTasksWidgetService.GetTopTasksDataAsync(Period, 5, _cts.Token).ConfigureAwait(false);
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        if (!disposing) return;
        // Cancel comes before Dispose because cancelling a disposed source throws, so a running
        // query would otherwise never be signalled.
        _cts.Cancel();
        _cts.Dispose();
    }
    
    protected void PreparePointColor(ChartSeriesPointCustomizationSettings pointSettings)
    {
        // Every point gets the same colour regardless of its value.
        pointSettings.PointAppearance.Color = MonitoringSectorColor.Violet;
    }
}
