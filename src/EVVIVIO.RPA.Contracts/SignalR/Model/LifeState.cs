namespace EVVIVIO.RPA.Contracts.SignalR.Model;

/// <summary>
/// Life state of an agent.
/// </summary>
public enum LifeState
{
    Offline
}
