namespace EVVIVIO.Master.Common.Exceptions;

/// <summary>
/// An operation broke a business rule; the message says which.
/// </summary>
public class BusinessLogicException : Exception
{
    public BusinessLogicException()
    {
    }

    public BusinessLogicException(string message) : base(message)
    {
    }
}
