namespace EVVIVIO.Master.Workflows.Services.Contracts;

/// <summary>
/// What access checks need to know of a workflow schema.
/// </summary>
public class WorkflowSchemaBaseInfo
{
    public long Id { get; set; }
    public long? AccessGroupId { get; set; }
}
