namespace EVVIVIO.Master.Common.Models.Enums;

/// <summary>
/// Action an agent is going through.
/// </summary>
public enum AgentAction
{
    Reconnecting,
}
