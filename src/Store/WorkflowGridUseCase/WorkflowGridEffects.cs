/*
 * Fluxor effects that carry out the grid's workflow actions through the schema and list services,
 * then report back by dispatching follow-up actions. Creating a workflow dispatches a result that
 * carries the new id, and fetching dispatches the loaded list. Deleting or stopping a workflow
 * dispatches a fresh fetch, so the reducers reload the grid. If a service call throws, the effect
 * ends before its dispatch and no follow-up action is sent.
 */
using Fluxor;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Workflows.Services.Contracts;

namespace Master.Store.WorkflowGridUseCase;

public class WorkflowGridEffects
{
    private readonly IWorkflowSchemaService _workflowSchemaService;
    private readonly IWorkflowListService _workflowListService;

    public WorkflowGridEffects(IWorkflowSchemaService workflowSchemaService, IWorkflowListService workflowListService)
    {
        _workflowSchemaService = workflowSchemaService;
        _workflowListService = workflowListService;
    }

    [EffectMethod]
    public async Task HandleCreateWorkflowAction(WorkflowGridActions.CreateWorkflowAction action, IDispatcher dispatcher)
    {
        // Create an empty workflow with the specified name and description
        long workflowId = await _workflowSchemaService.CreateEmptyAsync(action.Name, action.Description);
        dispatcher.Dispatch(new WorkflowGridActions.CreateWorkflowResultAction(workflowId));
    }

    /// <summary>
    /// The effect is bound by action type alone, so the handler takes no action parameter; the
    /// result reducer that receives the list clears the loading flag.
    /// </summary>
    [EffectMethod(typeof(WorkflowGridActions.FetchWorkflows))]
    public async Task HandleFetchWorkflowsAction(IDispatcher dispatcher)
    {
        var response = await _workflowSchemaService.ListAsync();
        dispatcher.Dispatch(new WorkflowGridActions.FetchWorkflowsResult(response));
    }


    [EffectMethod]
    public async Task HandleDeleteWorkflowAction(WorkflowGridActions.DeleteWorkflowAction action, IDispatcher dispatcher)
    {
        await _workflowSchemaService.DeleteAsync(action.Id);
        // The grid is refreshed by re-fetching the service's current list after the delete, not by
        // removing the row locally.
        dispatcher.Dispatch(new WorkflowGridActions.FetchWorkflows());
    }

    [EffectMethod]
    public async Task HandleStopWorkflowAction(WorkflowGridActions.StopWorkflowAction action, IDispatcher dispatcher)
    {
        await _workflowListService.StopWorkflowAsync(action.Id, true);
        dispatcher.Dispatch(new WorkflowGridActions.FetchWorkflows());
    }
}
