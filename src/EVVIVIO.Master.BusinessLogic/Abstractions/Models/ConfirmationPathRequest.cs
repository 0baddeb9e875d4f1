namespace EVVIVIO.Master.BusinessLogic.Abstractions.Models;

/// <summary>
/// A workflow activity waiting for a mailed confirmation, and the mail account that sent it.
/// A record, so equal requests collapse under Distinct.
/// </summary>
public sealed record ConfirmationPathRequest
{
    public Guid ActivityId { get; init; }

    public Guid WorkflowInstanceId { get; init; }

    public long WorkflowSchemaId { get; init; }

    public long? MailAccountId { get; init; }
}
