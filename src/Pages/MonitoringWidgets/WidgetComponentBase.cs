/*
 * Base for monitoring widgets: it fills in default parameters, derives the date period from them,
 * and forwards close, clone and parameter-change actions to the host, tagged with the widget's Id.
 * Parameters may arrive null and is replaced with a new instance in OnInitializedAsync, so Period
 * and Parameters are only dependable after that runs.
 */
using Microsoft.AspNetCore.Components;
using Master.Pages.MonitoringModels;
using Microsoft.Extensions.Localization;
using EVVIVIO.Master.Common.Models.BlazorModels;
using EVVIVIO.Master.Common.ViewModels.BlazorComponents;
using Master.HtmlHelpers;

namespace Master.Pages.MonitoringWidgets;

public partial class WidgetComponentBase : ComponentBase, IDisposable
{
    [Inject] protected IStringLocalizer<Shared.SharedResource> Localizer { get; set; } = null!;
    [Parameter] 
    public bool ShowFilters { get; set; } = true;
    [Parameter]
    public Guid Id { get; set; }
    [Parameter]
    public EventCallback<Guid> CloseCallback { get; set; }
    [Parameter]
    public EventCallback<Guid> CloneCallback { get; set; }
    [Parameter]
    public EventCallback<ParameterChangedMessage> ParametersChanged { get; set; }
    [Parameter]
    public WidgetParameters? Parameters { get; set; }
    [Parameter]
    public DatePeriod Period { get; set; } = null!;
    protected CancellationTokenSource Cts = new();
    protected EVVIVIO.Master.Common.Models.BlazorModels.ParameterList PrimaryParameterList { get; set; } = null!;

    protected override Task OnInitializedAsync()
    {
        Parameters ??= new WidgetParameters();
        // Period is always recomputed from the stored date-period id, overwriting any Period
        // passed in as a parameter.
        Period = DataHelper.GetDatePeriodById(Parameters.DatePeriodParameter);
        return base.OnInitializedAsync();
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        if (!disposing) return;
        // Cancelled, not disposed: a load still running when the page goes reads Cts.Token and stops.
        Cts.Cancel();
    }

    #region Events handling
    protected Task OnCloseCallbackAsync()
    {
        // Passing the Id lets the host tell which of several widgets asked to close.
        return CloseCallback.InvokeAsync(Id);
    }

    protected Task OnCloneCallbackAsync()
    {
        return  CloneCallback.InvokeAsync(Id);
    }
    
    public Task OnWidgetParametersChangedAsync(WidgetParameters e)
    {
        // The widget's Period is updated from the incoming parameters before the host is notified.
        Period = DataHelper.GetDatePeriodById(e.DatePeriodParameter);
        return ParametersChanged.InvokeAsync(new ParameterChangedMessage(Id, Parameters!));
    }
    #endregion
}
