namespace EVVIVIO.Master.Common.Exceptions.DataExceptions;

/// <summary>
/// A secret value was requested by a caller that may not read it.
/// </summary>
public class GetSecureDataException : Exception
{
    public GetSecureDataException()
    {
    }

    public GetSecureDataException(string message) : base(message)
    {
    }
}
