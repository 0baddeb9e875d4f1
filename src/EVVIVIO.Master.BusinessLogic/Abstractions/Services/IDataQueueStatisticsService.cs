using EVVIVIO.Master.BusinessLogic.Abstractions.Models.DataQueues;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Models.Enums;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

public interface IDataQueueStatisticsService
{
    /// <summary>
    /// Counts of the queue's items by status over the period (all time when null).
    /// </summary>
    Task<DataQueueSummaryStatistics> GetStatisticsByDataQueueAsync(long dataQueueId, Period? period);
}
