using EVVIVIO.Master.Common.Services.Abstractions.BlazorWidgetServices;
using EVVIVIO.Master.Common.ViewModels.BlazorComponents;
using Microsoft.Extensions.Localization;

namespace EVVIVIO.Master.BusinessLogic.Services.BlazorMonitoringWidgetServices;

/// <summary>
/// Running workflow processes by state; they are kept by the workflow engine, which is later work.
/// </summary>
public class ProcessesWidgetService : IProcessesWidgetService
{
    public IStringLocalizer Localizer { get; set; } = null!;

    public Task<IEnumerable<MonitoringDataItem>> GetProcessesCurrentStateDataAsync(CancellationToken cancellationToken)
    {
        throw new NotImplementedException();
    }
}
