namespace EVVIVIO.Master.Common.ViewModels.Lists;

/// <summary>
/// An agent group of an agent, by id and name.
/// </summary>
public record AgentGroupInfo(long Id, string Name);
