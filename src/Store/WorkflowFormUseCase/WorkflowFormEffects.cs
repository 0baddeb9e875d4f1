/*
 * Runs a workflow manually when a run-by-id action is dispatched. The handler first asks the user
 * cache service for a cancellation token source for that workflow id. The run goes ahead only when
 * that source is non-null, and its token is passed to the workflow service. If starting or running
 * throws, the handler dispatches a critical-error action for the form and an error action for the
 * canvas. It then removes the cached token for that id.
 */
using Fluxor;
using EVVIVIO.Master.BusinessLogic.Abstractions.Cache;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Workflows.Contracts.Models;
using EVVIVIO.Master.Workflows.Core.Exceptions;

namespace Master.Store.WorkflowFormUseCase;

public class WorkflowFormEffects
{
    private readonly IWorkflowListService _workflowService;
    private readonly IMasterUserCacheService _masterUserCacheService;

    public WorkflowFormEffects(IWorkflowListService workflowService, IMasterUserCacheService masterUserCacheService)
    {
        _workflowService = workflowService;
        _masterUserCacheService = masterUserCacheService;
    }

    [EffectMethod]
    public async Task HandleRunWorkflowByIdAction(WorkflowFormActions.RunWorkflowByIdAction action, IDispatcher dispatcher)
    {
        // A null id means there is nothing to run, so the action is ignored without dispatching
        // anything.
        if (action.Id.HasValue)
        {
            var cancellationTokenSource = await _masterUserCacheService.TryToAddWorkflowCancellationTokenAsync(action.Id.Value);

            // A null source skips the run entirely, again with no action dispatched.
            if (cancellationTokenSource != null)
            {
                try
                {
                    // Starts with the manual start type and an empty argument collection.
                    await _workflowService.RunWorkflowAsync(
                        action.Id.Value,
                        WorkflowStartTypes.Manual,
                        [],
                        cancellationTokenSource.Token);
                }
                catch (WorkflowStartingException ex)
                {
                    dispatcher.Dispatch(new WorkflowFormActions.CriticalErrorAction());
                    // Start failures pass their exception message as the last argument; the
                    // general handler below leaves it out.
                    dispatcher.Dispatch(new WorkflowCanvasUseCase.WorkflowCanvasActions.ErrorOccurredAction(null, null, null, ex, ex.Message));
                    // Removal happens only on failure.
                    _masterUserCacheService.RemoveWorkflowCancellationToken(action.Id.Value);
                }
                catch (Exception ex)
                {
                    dispatcher.Dispatch(new WorkflowFormActions.CriticalErrorAction());
                    dispatcher.Dispatch(new WorkflowCanvasUseCase.WorkflowCanvasActions.ErrorOccurredAction(null, null, null, ex));
                    _masterUserCacheService.RemoveWorkflowCancellationToken(action.Id.Value);
                }
            }
        }
    }
}
