namespace EVVIVIO.Master.BusinessLogic.Abstractions.Models.DataQueues;

/// <summary>
/// Counts and average times of a queue's items: current counts over all time, the last 24 hours
/// ("DayPeriod") and the chosen period ("ForPeriod").
/// </summary>
public class DataQueueSummaryStatistics
{
    public int NewCountAllPeriod { get; set; }

    public int ProcessingCountAllPeriod { get; set; }

    public TimeSpan AverageTimeInQueueDayPeriod { get; set; }

    public TimeSpan AverageProcessingTimeDayPeriod { get; set; }

    public int SlaTotalFailedCountDayPeriod { get; set; }

    public int ProcessedCountForPeriod { get; set; }

    public int BusinessErrorCountForPeriod { get; set; }

    public int TimeoutCountForPeriod { get; set; }

    public int TechnicalErrorCountForPeriod { get; set; }

    public int CanceledCountForPeriod { get; set; }

    public TimeSpan AverageTimeInQueueForPeriod { get; set; }

    public TimeSpan AverageProcessingTimeForPeriod { get; set; }

    public int SlaTotalFailedCountForPeriod { get; set; }
}
