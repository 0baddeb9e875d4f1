namespace EVVIVIO.Master.Common.Exceptions;

/// <summary>
/// A work definition cannot be changed while its work is running.
/// </summary>
public class RunningTaskEditException : Exception
{
    public RunningTaskEditException()
    {
    }

    public RunningTaskEditException(string message) : base(message)
    {
    }
}
