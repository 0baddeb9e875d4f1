namespace EVVIVIO.Master.Common.ViewModels;

/// <summary>
/// The work item log cleaning page: how many logs there are and which of them to delete.
/// </summary>
public class TaskHistoryLogsViewModel
{
    public long TotalLogsCount { get; set; }

    /// <summary>
    /// How many of the oldest logs to delete.
    /// </summary>
    public int LogsCountForDeletion { get; set; }

    /// <summary>
    /// When set, only logs up to this time are deleted.
    /// </summary>
    public DateTime? DateTo { get; set; }
}
