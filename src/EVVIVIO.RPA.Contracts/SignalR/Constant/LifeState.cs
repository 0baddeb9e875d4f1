namespace EVVIVIO.RPA.Contracts.SignalR.Constant;

/// <summary>
/// What an agent answers when asked for its state.
/// </summary>
public enum LifeState
{
    /// <summary>
    /// The agent did not answer.
    /// </summary>
    Offline,
}
