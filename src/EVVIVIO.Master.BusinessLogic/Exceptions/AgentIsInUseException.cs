namespace EVVIVIO.Master.BusinessLogic.Exceptions;

/// <summary>
/// The agent is in use, so it cannot be deleted or changed.
/// </summary>
public class AgentIsInUseException : Exception
{
    public AgentIsInUseException()
    {
    }

    public AgentIsInUseException(string message) : base(message)
    {
    }
}
