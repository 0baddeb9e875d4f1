namespace EVVIVIO.Master.Contracts.Responses.V2.Works;

/// <summary>
/// The WorkStatus name of the last run and when it got it; empty before any run.
/// </summary>
public class WorkListResponseStatusItem
{
    public string Status { get; set; } = null!;

    public DateTime? StatusTime { get; set; }
}
