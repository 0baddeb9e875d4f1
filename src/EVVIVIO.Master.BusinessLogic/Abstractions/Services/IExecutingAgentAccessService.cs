namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

/// <summary>
/// Registered with the agent services; no caller in the tree uses a member of it yet.
/// </summary>
public interface IExecutingAgentAccessService
{
}
