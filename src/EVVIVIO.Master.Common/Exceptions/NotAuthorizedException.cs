namespace EVVIVIO.Master.Common.Exceptions;

/// <summary>
/// The current user has no right to perform the operation.
/// </summary>
public class NotAuthorizedException : Exception
{
    public NotAuthorizedException()
    {
    }

    public NotAuthorizedException(string message) : base(message)
    {
    }
}
