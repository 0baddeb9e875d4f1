using EVVIVIO.RPA.Contracts.SignalR.Model;

namespace EVVIVIO.RPA.Contracts.SignalR.Model;

/// <summary>
/// An agent's answer to the agent hub's "GetState" call.
/// </summary>
public record StateModel(LifeState State);
