using EVVIVIO.Master.Common.ViewModels.BlazorComponents;
using Microsoft.Extensions.Localization;

namespace EVVIVIO.Master.Common.Services.Abstractions.BlazorWidgetServices;

public interface IHostsWidgetService
{
    /// <summary>
    /// Localizes the labels of the data; set by the widget before loading.
    /// </summary>
    IStringLocalizer Localizer { get; set; }

    Task<MonitoringDataItem> GetHostsInfoConnectedData(CancellationToken cancellationToken);

    Task<int> GetHostsInfoTotalCount(CancellationToken cancellationToken);

    Task<MonitoringDataItem> GetHostsInfoConnectedAgentsData(CancellationToken cancellationToken);

    Task<int> GetHostsInfoTotalAgentsCount(CancellationToken cancellationToken);
}
