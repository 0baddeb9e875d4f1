namespace EVVIVIO.RPA.Contracts.SignalR.Model;

/// <summary>
/// What an agent answers when asked for its state.
/// </summary>
public record StateModel(LifeState State);
