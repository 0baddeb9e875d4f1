namespace EVVIVIO.Master.Common.Models.Enums;

public static class AgentStates
{
    /// <summary>
    /// The states of an agent that is not connected.
    /// </summary>
    public static readonly IReadOnlyCollection<AgentState> DisconnectedStates = [AgentState.Disconnected, AgentState.Failed];
}
