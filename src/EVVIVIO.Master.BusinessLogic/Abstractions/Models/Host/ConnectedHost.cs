namespace EVVIVIO.Master.BusinessLogic.Abstractions.Models.Host;

/// <summary>
/// A host's live connection to the host hub.
/// </summary>
public class ConnectedHost
{
    public long HostId { get; set; }

    public string ConnectionId { get; set; } = null!;

    /// <summary>
    /// The version the host service reported; null until it does.
    /// </summary>
    public string? Version { get; set; }

    /// <summary>
    /// When the host last connected or pinged (UTC).
    /// </summary>
    public DateTime LastPing { get; set; }
}
