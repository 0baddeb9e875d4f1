using Microsoft.Extensions.Localization;
using EVVIVIO.Master.Common.ViewModels.BlazorComponents;

namespace EVVIVIO.Master.Common.Services.Abstractions.BlazorWidgetServices;

public interface IProcessesWidgetService
{
    /// <summary>
    /// Localizer of the widget, for the legend texts.
    /// </summary>
    IStringLocalizer Localizer { get; set; }

    Task<IEnumerable<MonitoringDataItem>> GetProcessesCurrentStateDataAsync(CancellationToken cancellationToken);
}
