namespace EVVIVIO.Master.Common.Models.BlazorModels;

/// <summary>
/// One work definition of the top tasks widget: its starts in the period by outcome, the average
/// run time and its starts hour by hour.
/// </summary>
public class TopTasksWidgetModel
{
    /// <summary>
    /// The name of the work definition.
    /// </summary>
    public string Name { get; set; } = string.Empty;

    public int StartsCount { get; set; }

    public int RunningCount { get; set; }

    public int SuccessCount { get; set; }

    public int FailedCount { get; set; }

    public int OtherStatusCount { get; set; }

    /// <summary>
    /// Average run time in seconds.
    /// </summary>
    public int AvgTimeSec { get; set; }

    /// <summary>
    /// Starts in each of the last hours, oldest first; the last one is the hour before now.
    /// </summary>
    public List<int> HourlyStartsCount { get; set; } = [];

    /// <summary>
    /// The hourly starts as chart points; the argument of each is its hour as an offset from now
    /// ("-12" .. "-1").
    /// </summary>
    public List<SparklineItem> GetSparklineData()
    {
        return HourlyStartsCount
            .Select((count, index) => new SparklineItem
            {
                Argument = (index - HourlyStartsCount.Count).ToString(),
                Value = count
            })
            .ToList();
    }
}
