namespace EVVIVIO.Master.Contracts.Requests.V2.Schedulers;

/// <summary>
/// Filter of the scheduler list: a search term and an access group.
/// </summary>
public class SchedulerListRequest
{
    public string? SearchTerm { get; set; }

    public long? AccessGroupId { get; set; }
}
