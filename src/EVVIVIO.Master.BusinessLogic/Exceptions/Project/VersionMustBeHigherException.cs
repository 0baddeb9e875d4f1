namespace EVVIVIO.Master.BusinessLogic.Exceptions.Project;

/// <summary>
/// A new project version must be higher than the versions already stored.
/// </summary>
public class VersionMustBeHigherException : Exception
{
    public VersionMustBeHigherException()
    {
    }

    public VersionMustBeHigherException(string message) : base(message)
    {
    }
}
