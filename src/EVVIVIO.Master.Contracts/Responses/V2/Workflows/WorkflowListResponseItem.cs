namespace EVVIVIO.Master.Contracts.Responses.V2.Workflows;

/// <summary>
/// A workflow of the list with the status of its last run (empty when it never ran).
/// </summary>
public class WorkflowListResponseItem
{
    public long Id { get; set; }

    public string Name { get; set; } = null!;

    public string? Description { get; set; }

    public string Status { get; set; } = "";

    public DateTime? LastStatusTime { get; set; }

    public string? AccessGroupName { get; set; }

    public DateTime CreatedOn { get; set; }

    public DateTime? ModifiedOn { get; set; }
}
