using EVVIVIO.Master.BusinessLogic.Abstractions.Services;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// Registered with the agent services; its interface has no members yet, as no caller uses one.
/// </summary>
public class ExecutingAgentAccessService : IExecutingAgentAccessService
{
}
