namespace EVVIVIO.RPA.Contracts.SignalR.Hubs;

/// <summary>
/// The hub that host services call (agent sessions they start, heartbeat, version). Clients call its methods by name over SignalR.
/// </summary>
public interface IHostHub;
