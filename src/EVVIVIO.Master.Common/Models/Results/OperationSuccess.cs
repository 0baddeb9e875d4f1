namespace EVVIVIO.Master.Common.Models.Results;

/// <summary>
/// Outcome of an operation that succeeded, with its message.
/// </summary>
public record OperationSuccess<T>(T Message) : OperationStatus<T>(Message)
{
    public override bool Success => true;
}
