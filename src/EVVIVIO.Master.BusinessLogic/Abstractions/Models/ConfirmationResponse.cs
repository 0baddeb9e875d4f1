namespace EVVIVIO.Master.BusinessLogic.Abstractions.Models;

/// <summary>
/// The answer received for a waiting workflow activity: the path chosen by the recipient.
/// </summary>
public sealed class ConfirmationResponse
{
    public Guid ActivityId { get; init; }

    public Guid WorkflowInstanceId { get; init; }

    public long WorkflowSchemaId { get; init; }

    public string Path { get; init; } = string.Empty;
}
