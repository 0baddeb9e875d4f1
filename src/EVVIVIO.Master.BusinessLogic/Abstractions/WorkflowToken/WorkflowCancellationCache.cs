namespace EVVIVIO.Master.BusinessLogic.Abstractions.WorkflowToken;

/// <summary>
/// Cached state of a running workflow's cancellation. Only registered so far; its members come
/// with the services that use it.
/// </summary>
public class WorkflowCancellationCache
{
}
