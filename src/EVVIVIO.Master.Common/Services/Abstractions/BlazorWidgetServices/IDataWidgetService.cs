using EVVIVIO.Master.Common.Models.BlazorModels;
using EVVIVIO.Master.Common.ViewModels.BlazorComponents;
using Microsoft.Extensions.Localization;

namespace EVVIVIO.Master.Common.Services.Abstractions.BlazorWidgetServices;

public interface IDataWidgetService
{
    /// <summary>
    /// Localizes the labels of the data; set by the widget before loading.
    /// </summary>
    IStringLocalizer Localizer { get; set; }

    /// <summary>
    /// The data queues to choose from in the widget's filter.
    /// </summary>
    Task<ParameterList> GetQueuesListAsync(CancellationToken cancellationToken);

    /// <param name="queueId">The chosen queue, or -1 for all.</param>
    Task<IEnumerable<MonitoringDataItem>> GetQueuesStatDataAsync(DatePeriod period, long queueId, CancellationToken cancellationToken);
}
