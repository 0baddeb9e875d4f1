namespace EVVIVIO.Master.BusinessLogic.Abstractions.Models.AgentConnection;

/// <summary>
/// An agent's connection to the agent hub as it changed.
/// </summary>
public class ConnectionState
{
    public long? AgentId { get; set; }

    public string? AgentName { get; set; }

    public long? HostId { get; set; }

    public string? ClientVersion { get; set; }

    public bool IsConnected { get; set; }

    public bool IsReconnection { get; set; }
}
