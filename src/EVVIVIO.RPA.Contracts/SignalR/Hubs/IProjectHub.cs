namespace EVVIVIO.RPA.Contracts.SignalR.Hubs;

/// <summary>
/// The hub that agents call to stream project files. Clients call its methods by name over SignalR.
/// </summary>
public interface IProjectHub;
