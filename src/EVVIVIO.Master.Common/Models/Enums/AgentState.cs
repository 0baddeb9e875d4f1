namespace EVVIVIO.Master.Common.Models.Enums;

/// <summary>
/// Connection state of an agent to the agent hub.
/// </summary>
public enum AgentState
{
    Disconnected,
    Connected,
    /// <summary>
    /// Disconnected after its start or its run failed.
    /// </summary>
    Failed,
}
