using EVVIVIO.Master.Common.ViewModels.BlazorComponents;
using Microsoft.Extensions.Localization;

namespace EVVIVIO.Master.Common.Services.Abstractions.BlazorWidgetServices;

public interface IAgentsWidgetService
{
    /// <summary>
    /// Localizes the labels of the data; set by the widget before loading.
    /// </summary>
    IStringLocalizer Localizer { get; set; }

    Task<IEnumerable<MonitoringDataItem>> GetAgentsCurrentStateDataAsync(CancellationToken cancellationToken);
}
