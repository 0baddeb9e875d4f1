namespace EVVIVIO.Master.Common.Constants;

/// <summary>
/// Names of the distributed locks.
/// </summary>
public static class MasterLockNames
{
    /// <summary>Lock around connecting and disconnecting one agent; format with the agent id.</summary>
    public const string AgentConnectionLock = "AgentConnectionLock_{0}";

    /// <summary>Lock around one agent hub client; format with the hub client identifier.</summary>
    public const string AgentLock = "AgentLock_{0}";
}
