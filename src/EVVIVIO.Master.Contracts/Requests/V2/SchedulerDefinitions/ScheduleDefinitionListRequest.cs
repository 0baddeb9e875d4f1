namespace EVVIVIO.Master.Contracts.Requests.V2.SchedulerDefinitions;

/// <summary>
/// Filter of the schedule definition list: a search term.
/// </summary>
public class ScheduleDefinitionListRequest
{
    public string? SearchTerm { get; set; }
}
