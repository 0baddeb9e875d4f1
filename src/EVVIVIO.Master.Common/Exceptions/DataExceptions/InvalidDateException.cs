namespace EVVIVIO.Master.Common.Exceptions.DataExceptions;

/// <summary>
/// A value that must be a date could not be read as one.
/// </summary>
public class InvalidDateException : Exception
{
    public InvalidDateException()
    {
    }

    public InvalidDateException(string message) : base(message)
    {
    }
}
