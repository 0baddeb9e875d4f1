namespace EVVIVIO.Master.BusinessLogic.Abstractions.Models.Cleaner;

/// <summary>
/// Which work item logs to clean: the oldest <see cref="LogsCount"/> logs up to <see cref="DateTo"/>.
/// </summary>
public class CleanerSettings
{
    public int LogsCount { get; set; }

    public DateTime? DateTo { get; set; }
}
