namespace EVVIVIO.Master.Common.Infrastructure.Exceptions;

/// <summary>
/// The record was changed by someone else since it was read, so the update was not applied.
/// </summary>
public class ConcurrentUpdateException : Exception
{
    public ConcurrentUpdateException()
    {
    }

    public ConcurrentUpdateException(string message) : base(message)
    {
    }
}
