/*
 * Handles the fetch request by registering custom activities, listing all activity definitions and
 * dispatching them as a dictionary keyed by unique name. If any step throws, it dispatches a
 * critical form error and a canvas error action carrying the exception instead of a result.
 */
using Fluxor;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Workflows.Contracts.Models;
using EVVIVIO.Master.Workflows.Services.Contracts;

namespace Master.Store.ActivityDefinitionsUseCase;

public class ActivityDefinitionsCacheEffects
{
    private readonly IWorkflowListService WorkflowListService;
    private readonly IWorkflowService WorkflowService;

    public ActivityDefinitionsCacheEffects(IWorkflowListService workflowListService, IWorkflowService workflowService)
    {
        this.WorkflowListService = workflowListService;
        this.WorkflowService = workflowService;
    }

    [EffectMethod]
    public async Task HandleFetchActivityDefinitionsAction(
        ActivityDefinitionsCacheActions.FetchActivityDefinitionsAction action, IDispatcher dispatcher)
    {
        try
        {
            // Runs before the listing call, so the list is requested only after custom activities
            // have been registered.
            WorkflowService.RegisterCustomActivities();
            
            var activityDefinitionList = await WorkflowListService.ListActivityDefinitionsAsync();
            // ToDictionary throws on a duplicate UniqueName. That exception lands in the catch
            // below, so no result action is dispatched.
            var activityDefinitionDictionary = activityDefinitionList.ToDictionary(k=>k.UniqueName, v=>v);
            dispatcher.Dispatch(new ActivityDefinitionsCacheActions.FetchActivityDefinitionsActionResult(
                activityDefinitionDictionary)
                ); 
        }
        catch (Exception e)
        {
            dispatcher.Dispatch(new WorkflowFormUseCase.WorkflowFormActions.CriticalErrorAction());
            dispatcher.Dispatch(
                new WorkflowCanvasUseCase.WorkflowCanvasActions.ErrorOccurredAction(null, null, null, e, "Could not load custom activity definitions"));
        }
    }
}
