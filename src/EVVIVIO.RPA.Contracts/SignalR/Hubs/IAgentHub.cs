namespace EVVIVIO.RPA.Contracts.SignalR.Hubs;

/// <summary>
/// The hub that robot agents call (runs, logs, data queues, parameters). Clients call its methods by name over SignalR.
/// </summary>
public interface IAgentHub;
