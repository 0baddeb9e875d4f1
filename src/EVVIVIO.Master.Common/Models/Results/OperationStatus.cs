namespace EVVIVIO.Master.Common.Models.Results;

/// <summary>
/// Outcome of an operation that did not succeed, with the message that tells why.
/// </summary>
public record OperationStatus<T>(T Message)
{
    public virtual bool Success => false;
}
