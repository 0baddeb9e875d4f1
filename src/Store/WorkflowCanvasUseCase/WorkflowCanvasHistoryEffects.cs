/*
 * Replays recorded canvas history for undo and redo as Fluxor effects. The undo and redo handlers
 * ask the history manager to start a step, read the recorded DiagramAction and element id, and
 * call the helper that reverses that change (undo) or applies it again (redo). Each helper reads
 * the element from one snapshot (fromState) and runs the workflow reducers directly as functions
 * on a base snapshot to compute the next WorkflowSequenceState. It then dispatches a
 * WorkflowCanvasStateUpdateAction carrying that state. Some helpers change the diagram themselves
 * before dispatching; others pass the element as DataAction so the update handler renders it, and
 * that handler then calls ActionCompleted on the history manager.
 */
using System.Collections.Immutable;
using Fluxor;
using Master.Pages.Workflows.Components.Modal;
using Master.Services.WorkflowsUI.Diagram;
using Master.Store.WorkflowCanvasUseCase.Models;
using Master.Store.WorkflowCanvasUseCase.Models.ParameterDefinitions;
using Master.Store.WorkflowCanvasUseCase.Reducers;
using EVVIVIO.Master.Workflows.Contracts.Models;

namespace Master.Store.WorkflowCanvasUseCase;

/// <summary>
/// Fluxor effect class whose two services are the only state it holds; the workflow snapshots come
/// from the history manager, and each helper builds a new state from them without changing them.
/// </summary>
public class WorkflowCanvasHistoryEffects(IWorkflowDiagramService diagramService,
                                          IWorkflowStateHistoryManager workflowStateHistoryManager)
{
    /// <summary>
    /// Draws, moves and removes nodes and links on the rendered diagram, apart from the store
    /// state.
    /// </summary>
    private readonly IWorkflowDiagramService _diagramService = diagramService;
    /// <summary>
    /// Supplies the history entries: Current and InProgress each expose an Action, an element Id
    /// and a State snapshot, and this manager also gates steps with TryStartUndo/TryStartRedo and
    /// is told when a step ends through ActionCompleted.
    /// </summary>
    private readonly IWorkflowStateHistoryManager _workflowStateHistoryManager = workflowStateHistoryManager;

    /// <summary>
    /// Undo dispatch: the kind of change and the element id come from Current, and each case calls
    /// the helper for the opposite change.
    /// </summary>
    [EffectMethod]
    public Task HandleWorkflowCanvasStateUndoAction(WorkflowCanvasActions.WorkflowCanvasStateUndoAction action,
                                                    IDispatcher dispatcher)
    {
        // When the manager refuses to start an undo, the handler returns without dispatching
        // anything.
        if (!_workflowStateHistoryManager.TryStartUndo())
        {
            return Task.CompletedTask;
        }

        // Removals act on Current.State alone, while re-additions copy the element's data out of
        // InProgress.State onto Current.State as the base.
        switch (_workflowStateHistoryManager.Current.Action)
        {
            // Undoing an added node removes that node, together with whatever the cascade reducer
            // removes with it, from the current snapshot.
            case DiagramAction.AddNode:
                {
                    RemoveActivity(_workflowStateHistoryManager.Current.State,
                                   _workflowStateHistoryManager.Current.Id,
                                   dispatcher);
                    break;
                }
            // Undoing a removal rebuilds the node from InProgress.State, where it still exists,
            // and inserts it into Current.State.
            case DiagramAction.RemoveNode:
                {
                    AddActivity(_workflowStateHistoryManager.InProgress.State,
                                _workflowStateHistoryManager.Current.State,
                                _workflowStateHistoryManager.Current.Id,
                                dispatcher);
                    break;
                }
            // Restores the name, description and parameters held for the node in InProgress.State
            // on top of Current.State.
            case DiagramAction.UpdateNode:
                {
                    UpdateActivity(_workflowStateHistoryManager.InProgress.State,
                                   _workflowStateHistoryManager.Current.State,
                                   _workflowStateHistoryManager.Current.Id,
                                   dispatcher);
                    break;
                }
            // The position is read from InProgress.State and written into Current.State.
            case DiagramAction.UpdateNodePosition:
                {
                    UpdateActivityPosition(_workflowStateHistoryManager.InProgress.State,
                                           _workflowStateHistoryManager.Current.State,
                                           _workflowStateHistoryManager.Current.Id,
                                           dispatcher);
                    break;
                }
            // Undoing an added link removes it from the current snapshot.
            case DiagramAction.AddLink:
                {
                    RemoveLink(_workflowStateHistoryManager.Current.State,
                                   _workflowStateHistoryManager.Current.Id,
                                   dispatcher);
                    break;
                }
            // The removed link and its two ports are looked up in InProgress.State.
            case DiagramAction.RemoveLink:
                {
                    AddLink(_workflowStateHistoryManager.InProgress.State,
                               _workflowStateHistoryManager.Current.State,
                               _workflowStateHistoryManager.Current.Id,
                               dispatcher);
                    break;
                }
            // Only child-task parameters are handled by RemoveParameter; other parameter kinds
            // produce no change.
            case DiagramAction.AddNodeParameter:
                {
                    RemoveParameter(_workflowStateHistoryManager.Current.State,
                                   _workflowStateHistoryManager.Current.Id,
                                   dispatcher);
                    break;
                }
            // Re-adds a child-task parameter and its hidden child task from InProgress.State.
            case DiagramAction.RemoveNodeParameter:
                {
                    AddParameter(_workflowStateHistoryManager.InProgress.State,
                               _workflowStateHistoryManager.Current.State,
                               _workflowStateHistoryManager.Current.Id,
                               dispatcher);
                    break;
                }
        }
        // Action kinds not listed in the switch, and helpers that return early, dispatch no update
        // action, so ActionCompleted is not reached for that step.
        return Task.CompletedTask;
    }

    /// <summary>
    /// Redo mirrors undo, but both the change kind and the element id come from InProgress, and
    /// each case repeats the recorded change instead of reversing it.
    /// </summary>
    [EffectMethod]
    public Task HandleWorkflowCanvasStateRedoAction(WorkflowCanvasActions.WorkflowCanvasStateRedoAction action,
                                                    IDispatcher dispatcher)
    {
        // When the manager refuses to start a redo, the handler returns without dispatching
        // anything.
        if (!_workflowStateHistoryManager.TryStartRedo())
        {
            return Task.CompletedTask;
        }

        // Additions take the element from InProgress.State and insert it into Current.State;
        // removals work on Current.State alone.
        switch (_workflowStateHistoryManager.InProgress.Action)
        {
            // Replays the node addition, including child tasks referenced by its child-task
            // parameters.
            case DiagramAction.AddNode:
                {
                    AddActivity(_workflowStateHistoryManager.InProgress.State,
                                _workflowStateHistoryManager.Current.State,
                                _workflowStateHistoryManager.InProgress.Id,
                                dispatcher);
                    break;
                }
            // Replays the removal on the current snapshot using the recorded id.
            case DiagramAction.RemoveNode:
                {
                    RemoveActivity(_workflowStateHistoryManager.Current.State,
                                   _workflowStateHistoryManager.InProgress.Id,
                                   dispatcher);
                    break;
                }
            // UpdateActivity is called with the same state pair as in undo; only the id source
            // differs.
            case DiagramAction.UpdateNode:
                {
                    UpdateActivity(_workflowStateHistoryManager.InProgress.State,
                                   _workflowStateHistoryManager.Current.State,
                                   _workflowStateHistoryManager.InProgress.Id,
                                   dispatcher);
                    break;
                }
            // Moves the node to the position it has in InProgress.State.
            case DiagramAction.UpdateNodePosition:
                {
                    UpdateActivityPosition(_workflowStateHistoryManager.InProgress.State,
                                           _workflowStateHistoryManager.Current.State,
                                           _workflowStateHistoryManager.InProgress.Id,
                                           dispatcher);
                    break;
                }
            // The link is replayed only when it and both of its ports exist in InProgress.State.
            case DiagramAction.AddLink:
                {
                    AddLink(_workflowStateHistoryManager.InProgress.State,
                               _workflowStateHistoryManager.Current.State,
                               _workflowStateHistoryManager.InProgress.Id,
                               dispatcher);
                    break;
                }
            // Replays the link removal on the current snapshot.
            case DiagramAction.RemoveLink:
                {
                    RemoveLink(_workflowStateHistoryManager.Current.State,
                               _workflowStateHistoryManager.InProgress.Id,
                               dispatcher);
                    break;
                }
            // Replays adding a child-task parameter and its hidden child task.
            case DiagramAction.AddNodeParameter:
                {
                    AddParameter(_workflowStateHistoryManager.InProgress.State,
                               _workflowStateHistoryManager.Current.State,
                               _workflowStateHistoryManager.InProgress.Id,
                               dispatcher);
                    break;
                }
            // Replays removing a child-task parameter together with its child task.
            case DiagramAction.RemoveNodeParameter:
                {
                    RemoveParameter(_workflowStateHistoryManager.Current.State,
                               _workflowStateHistoryManager.InProgress.Id,
                               dispatcher);
                    break;
                }
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Runs for every WorkflowCanvasStateUpdateAction, including those dispatched by the helpers
    /// below; it renders the DataAction when one is given and then ends the history step.
    /// </summary>
    [EffectMethod]
    public Task HandleWorkflowCanvasStateUpdateAction(WorkflowCanvasActions.
                                                      WorkflowCanvasStateUpdateAction action,
                                                      IDispatcher dispatcher)
    {
        // RemoveNode, RemoveLink and position updates are dispatched without DataAction because
        // their helpers already changed the diagram, so only ActionCompleted runs for them.
        if (action.DataAction is not null)
        {
            switch (action.Action)
            {
                case DiagramAction.AddNode:
                    // The cast assumes AddNode always carries an ActivityState; a DataAction of
                    // another type would throw InvalidCastException.
                    ActivityState activityState = (ActivityState)action.DataAction;

                    // Add a new activity rendering on the diagram
                    if (!activityState.IsHidden)
                    {
                        _diagramService.AddNewNodeToDiagram(activityState);
                    }
                    break;

                // The helpers in this class send the LinkState of the re-added link here.
                case DiagramAction.AddLink:
                    LinkState linkState = (LinkState)action.DataAction;

                    // Add new link rendering on the diagram
                    _diagramService.AddNewLinkToDiagram(linkState);
                    break;

                // For history replays this is the activity as it appears in the snapshot being
                // applied (fromState), or the owner of a changed child-task parameter.
                case DiagramAction.UpdateNode:
                    ActivityState activity = (ActivityState)action.DataAction;

                    // Update activity render on the diagram
                    _diagramService.UpdateNode(activity);
                    break;
            }
        }

        // Called whether or not a DataAction was present and for any action kind, including kinds
        // the switch ignores.
        _workflowStateHistoryManager.ActionCompleted();

        return Task.CompletedTask;
    }

    /// <summary>
    /// Inserts an activity taken from fromState into toState. Child tasks named by its child-task
    /// parameters are added first, and then the activity itself with its parameters, results and
    /// ports. It is a no-op when the id is absent.
    /// </summary>
    public void AddActivity(WorkflowSequenceState fromState, WorkflowSequenceState toState,
                            Guid activityId, IDispatcher dispatcher)
    {
        // A missing activity ends the method silently, so no update action is dispatched.
        ActivityState? activity = fromState.ActivitiesContainer.GetByKey(activityId);
        if (activity is null)
        {
            return;
        }

        // Ids that cannot be resolved in fromState yield null, and the Where drops them, so
        // dangling ids are skipped.
        List<ActivityParameterState> nestedParams = activity.ParameterIds.Select(p => fromState.ParametersContainer.GetByKey(p))
                                                                            .Where(p => p != default!).ToList();
        // Starts from toState and is replaced by a new record for each child task found, so
        // toState itself is left unchanged.
        WorkflowSequenceState stateWithUpdatedChildTasks = toState;
        nestedParams.ForEach(p =>
        {
            // Example: activity A has parameters P1 (plain) and P2 (ChildTaskInfo pointing at C);
            // only P2 matches here, so C, C's parameters and C's ports are added before A is.
            if (p is ActivityParameterState.ChildTaskInfo childTaskParam
                && fromState.ActivitiesContainer.ById.TryGetValue(childTaskParam.ChildTaskGuid,
                                                                   out ActivityState? childTask))
            {
                List<ActivityParameterState> childTaskNestedParams = childTask.ParameterIds.Select(p => fromState.ParametersContainer.GetByKey(p))
                                                                              .Where(p => p != default!).ToList();
                List<ActivityPortState> childTaskPorts = childTask.PortIds.Select(p => fromState.PortsContainer.GetByKey(p))
                                                                        .Where(p => p != default!).ToList();

                // The child task keeps the IsHidden value it has in fromState, and its results are
                // not copied.
                stateWithUpdatedChildTasks = stateWithUpdatedChildTasks with
                {
                    ActivitiesContainer = stateWithUpdatedChildTasks.ActivitiesContainer.Add(childTask),
                    ParametersContainer = stateWithUpdatedChildTasks.ParametersContainer.AddRange(childTaskNestedParams),
                    PortsContainer = stateWithUpdatedChildTasks.PortsContainer.AddRange(childTaskPorts),
                };
            }
        });

        // Results and ports are resolved in the same way, with unknown ids skipped.
        List<ActivityResultState> activityResults = activity.ResultIds.Select(p => fromState.ResultContainer.GetByKey(p))
                                                                      .Where(p => p != default!).ToList();
        List<ActivityPortState> activityPorts = activity.PortIds.Select(p => fromState.PortsContainer.GetByKey(p))
                                                                .Where(p => p != default!).ToList();

        // Creating the new activity state by adding activity with nested definition parameters
        WorkflowCanvasActions.AddActivityFromDefinitionAction addActivityAction = new(new ActivityState.ActivityCreationResult(
                    activity,
                    nestedParams,
                    activityResults,
                    activityPorts));

        // The reducer is called directly to compute the state; the AddActivityFromDefinitionAction
        // itself is never dispatched.
        WorkflowSequenceState newWorkflowState = WorkflowSequenceActivitiesReducers.AddActivityFromDefinitionAction(
            stateWithUpdatedChildTasks, addActivityAction);
        // Passing the activity as DataAction makes the update handler draw it, unless it is
        // hidden.
        dispatcher.Dispatch(new WorkflowCanvasActions.
                                WorkflowCanvasStateUpdateAction(newWorkflowState,
                                                                DiagramAction.AddNode,
                                                                activity));
    }

    /// <summary>
    /// Removes an activity from fromState using the cascade reducer and takes it off the diagram;
    /// unknown ids are ignored without dispatching.
    /// </summary>
    public void RemoveActivity(WorkflowSequenceState fromState, Guid activityId, IDispatcher dispatcher)
    {
        ActivityState? activity = fromState.ActivitiesContainer.GetByKey(activityId);
        if (activity is null)
        {
            return;
        }

        // Removal of related entries is left to ReduceCascadeRemoveActivityAction.
        WorkflowCanvasActions.CascadeRemoveActivityAction removeActivityAction = new(activity);

        // Creating the new activity state by removing activity with nested definition parameters
        WorkflowSequenceState newWorkflowState = WorkflowSequenceActivitiesReducers.
                                                 ReduceCascadeRemoveActivityAction(
                                                        fromState,
                                                        removeActivityAction);

        // Removing activity rendering from the diagram
        _diagramService.RemoveNodeFromDiagram(activity);

        // No DataAction is passed because the node was already removed from the diagram above.
        dispatcher.Dispatch(new WorkflowCanvasActions.
                                WorkflowCanvasStateUpdateAction(newWorkflowState,
                                                                DiagramAction.RemoveNode));
    }

    /// <summary>
    /// Sets the activity in toState to the name, description and parameters it has in fromState.
    /// Nothing happens unless the id exists in both snapshots.
    /// </summary>
    public void UpdateActivity(WorkflowSequenceState fromState, WorkflowSequenceState toState,
                               Guid activityId, IDispatcher dispatcher)
    {
        // Despite the names, "new" is the toState copy (the base) and "old" is the fromState copy
        // (the values applied).
        ActivityState? newActivity = toState.ActivitiesContainer.GetByKey(activityId);
        ActivityState? oldActivity = fromState.ActivitiesContainer.GetByKey(activityId);

        // If either copy is missing, no state is computed and nothing is dispatched.
        if (newActivity is not null && oldActivity is not null)
        {
            IEnumerable<ActivityParameterState> newActivityParameters
                        = newActivity.ParameterIds.Select(pId => toState.ParametersContainer.GetByKey(pId))
                                                  .Where(p => p != default!);
            IEnumerable<ActivityParameterState> oldActivityParameters
                        = oldActivity.ParameterIds.Select(pId =>  fromState.ParametersContainer.GetByKey(pId))
                                                  .Where(p => p != default!);

            // Getting parameters difference
            Dictionary<WorkflowModal.ParameterOperation, List<ActivityParameterState>> parametersDiff
                       = ParametersDiffCalculator.Calculate(newActivityParameters, oldActivityParameters);

            // The parameter changes are stacked on toState in the order update, create, delete,
            // each step feeding the next.
            WorkflowSequenceState parametersChangedWorkflowSequenceState = toState;
            // Replaces the parameters listed under Update for this activity.
            if (parametersDiff[WorkflowModal.ParameterOperation.Update].Count != 0)
            {
                parametersChangedWorkflowSequenceState = WorkflowSequenceParametersReducers.
                    ReduceBulkUpdateParametersAction(parametersChangedWorkflowSequenceState,
                            new WorkflowCanvasActions.BulkUpdateParametersAction(
                                            activityId,
                                            parametersDiff[WorkflowModal.ParameterOperation.Update]));
            }

            // Adds the parameters listed under Create to this activity.
            if (parametersDiff[WorkflowModal.ParameterOperation.Create].Count != 0)
            {
                parametersChangedWorkflowSequenceState = WorkflowSequenceParametersReducers.
                    ReduceBulkAddParametersAction(parametersChangedWorkflowSequenceState,
                            new WorkflowCanvasActions.BulkAddParametersAction(
                                            activityId,
                                            parametersDiff[WorkflowModal.ParameterOperation.Create]));
            }

            // Only the ids of the parameters under Delete are handed to the bulk-remove reducer.
            if (parametersDiff[WorkflowModal.ParameterOperation.Delete].Count != 0)
            {
                parametersChangedWorkflowSequenceState = WorkflowSequenceParametersReducers.
                    ReduceBulkRemoveParametersAction(parametersChangedWorkflowSequenceState,
                            new WorkflowCanvasActions.BulkRemoveParametersAction(
                                                        activityId,
                                                        parametersDiff[WorkflowModal.
                                                            ParameterOperation.Delete].Select(p => p.Id)));
            }

            // Full activity update
            WorkflowCanvasActions.FullUpdateActivityAction fullUpdateActivityAction = new(
                                    newActivity with
                                    {
                                        Name = oldActivity.Name,
                                        Description = oldActivity.Description,
                                        ParameterIds = ImmutableList.Create(oldActivity.ParameterIds.ToArray())
                                    },
                                    true);

            // Creating the new activity state by updating name, description and parameters
            WorkflowSequenceState workflowStateWithChangedActivity = WorkflowSequenceActivitiesReducers.
                                                                     ReduceFullUpdateActivityAction(
                                                                         parametersChangedWorkflowSequenceState,
                                                                         fullUpdateActivityAction);

            // The merged activity keeps every other field from toState but takes Name, Description
            // and ParameterIds, copied in fromState's order, from fromState. For example, a node
            // named "B" at (10,20) in toState and "A" in fromState ends up named "A" at (10,20).
            // DataAction is the fromState copy, which the update handler redraws.
            dispatcher.Dispatch(new WorkflowCanvasActions.
                                    WorkflowCanvasStateUpdateAction(workflowStateWithChangedActivity,
                                                                    DiagramAction.UpdateNode,
                                                                    oldActivity));
        }
    }

    /// <summary>
    /// Moves an activity to the position recorded for it in fromState, both on the diagram and in a
    /// copy of toState.
    /// </summary>
    public void UpdateActivityPosition(WorkflowSequenceState fromState, WorkflowSequenceState toState,
                                       Guid activityId, IDispatcher dispatcher)
    {
        // The target position is read from fromState; if the activity is missing there, nothing is
        // drawn or dispatched.
        ActivityState? movedActivity = fromState.ActivitiesContainer.GetByKey(activityId);
        if (movedActivity is not null)
        {
            // Update activity position on the diagram
            _diagramService.UpdateNodePosition(movedActivity);

            // Only the id and the fromState position go into the action, so the rest of the
            // toState activity is kept.
            WorkflowCanvasActions.UpdateActivityPositionAction updateActivityPositionAction = new(activityId, movedActivity.Position);

            // Creating the new activity state by updating position
            WorkflowSequenceState newWorkflowState = WorkflowSequenceActivitiesReducers.
                                                     ReduceUpdateActivityPositionAction(
                                                                toState,
                                                                updateActivityPositionAction);

            // No DataAction is passed because the diagram was already moved above.
            dispatcher.Dispatch(new WorkflowCanvasActions.
                                    WorkflowCanvasStateUpdateAction(newWorkflowState,
                                                                    DiagramAction.UpdateNodePosition));
        }
    }

    /// <summary>
    /// Re-creates a link from fromState in toState and on the diagram. It does nothing unless the
    /// link and both of its ports exist in fromState.
    /// </summary>
    private void AddLink(WorkflowSequenceState fromState, WorkflowSequenceState toState,
                            Guid linkId, IDispatcher dispatcher)
    {
        LinkState? linkToCreate = fromState.LinksContainer.GetByKey(linkId);
        if (linkToCreate is not null)
        {
            // Both ports come from fromState because the diagram needs them to anchor the link.
            ActivityPortState? sourcePort = fromState.PortsContainer.GetByKey(linkToCreate.SourcePortId);
            ActivityPortState? targetPort = fromState.PortsContainer.GetByKey(linkToCreate.TargetPortId);

            if (sourcePort is not null && targetPort is not null)
            {
                // Add new link rendering on the diagram
                _diagramService.AddNewLinkToDiagram(linkToCreate, sourcePort, targetPort);

                // The link is first added as it is stored and then retargeted in a second reducer
                // pass.
                WorkflowCanvasActions.AddLinkAction addLinkAction = new(linkToCreate);

                // Creating the new state by adding link
                WorkflowSequenceState stateWithCreatedLink = WorkflowSequenceLinksReducer.
                                                             ReduceAddLinkAction(
                                                                   toState,
                                                                   addLinkAction);

                // Sets the link's target id, target port id and the target port's outcome string
                // from the fromState port.
                WorkflowCanvasActions.UpdateLinkTargetAction updateLinkTargetAction = new(linkId, linkToCreate.TargetId,
                                                                       targetPort.Id, targetPort.Outcome.ToValidString());
                // Creating the new state by updating link target
                WorkflowSequenceState linkTargetModifiedWorkflowSequenceState = WorkflowSequenceLinksReducer.
                                   ReduceUpdateLinkTargetAction(
                                         stateWithCreatedLink,
                                         updateLinkTargetAction);

                // The link is also passed as DataAction, so the update handler hands it to the
                // diagram service as well.
                dispatcher.Dispatch(new WorkflowCanvasActions.
                                        WorkflowCanvasStateUpdateAction(linkTargetModifiedWorkflowSequenceState,
                                                                        DiagramAction.AddLink,
                                                                        linkToCreate));
            }
        }
    }

    /// <summary>
    /// Removes a link found in fromState from the state and from the diagram; unknown ids are
    /// ignored.
    /// </summary>
    private void RemoveLink(WorkflowSequenceState fromState, Guid linkId, IDispatcher dispatcher)
    {
        LinkState? linkState = fromState.LinksContainer.GetByKey(linkId);
        if (linkState is not null)
        {
            // The second argument is passed to the reducer as true.
            WorkflowCanvasActions.RemoveLinkAction removeLinkAction = new(linkState.Id, true);

            // Creating the new state by removing link
            WorkflowSequenceState stateWithRemovedLink = WorkflowSequenceLinksReducer.
                                                         ReduceRemoveLinkAction(
                                                                fromState,
                                                                removeLinkAction);

            // Remove link rendering from the diagram
            _diagramService.RemoveLinkFromDiagram(linkState);

            // Null DataAction because the diagram was already updated above.
            dispatcher.Dispatch(new WorkflowCanvasActions.
                                WorkflowCanvasStateUpdateAction(stateWithRemovedLink,
                                                                DiagramAction.RemoveLink,
                                                                null));
        }
    }

    /// <summary>
    /// Re-adds a child-task parameter to its owning activity in toState and inserts its child task
    /// as a hidden activity. Parameters of any other kind, or whose child task is missing from
    /// fromState, are ignored without dispatching.
    /// </summary>
    private static void AddParameter(WorkflowSequenceState fromState, WorkflowSequenceState toState, Guid parameterId, IDispatcher dispatcher)
    {
        ActivityParameterState? parameter = fromState.ParametersContainer.GetByKey(parameterId);
        if (parameter is not ActivityParameterState.ChildTaskInfo childParameter
            || !fromState.ActivitiesContainer.ById.TryGetValue(childParameter.ChildTaskGuid,
                                                               out ActivityState? childTask))
        {
            return;
        }

        // Finds the owner by scanning fromState for the first activity whose ParameterIds contains
        // the id; First throws InvalidOperationException if none does.
        ActivityState ownerActivity = fromState.ActivitiesContainer.ById.First(p => p.Value.ParameterIds.Contains(parameterId)).Value;

        // The parameter is attached to the owner's id in toState.
        WorkflowCanvasActions.AddParameterAction addParameterAction = new(ownerActivity.Id, parameter);
        WorkflowSequenceState stateWithAddedParameter = WorkflowSequenceParametersReducers.
                                                         ReduceAddParameterAction(toState, addParameterAction);

        // Nested parameters are resolved from fromState, dropping ids that do not resolve.
        List<ActivityParameterState> chilTaskNestedParams = [.. childTask.ParameterIds
                                                    .Select(p => fromState.ParametersContainer.GetByKey(p))
                                                    .Where(p => p != default!)];
        // The with-expression makes a copy, so the fromState record is left as it is; the copy is
        // stored with IsHidden set to true.
        ActivityState childTaskClone = childTask with { IsHidden = true };

        // The child task is added without results or ports.
        WorkflowCanvasActions.AddActivityFromDefinitionAction addActivityAction = new(new ActivityState.ActivityCreationResult(
                childTaskClone,
                chilTaskNestedParams,
                [], []));

        // Both reducers run as plain functions, one after the other, on the same chain of states.
        WorkflowSequenceState newWorkflowState = WorkflowSequenceActivitiesReducers.AddActivityFromDefinitionAction(stateWithAddedParameter, addActivityAction);

        // The owner, as it is in fromState, is sent as an UpdateNode so the handler redraws the
        // owner node instead of adding a node.
        dispatcher.Dispatch(new WorkflowCanvasActions.
                                WorkflowCanvasStateUpdateAction(newWorkflowState,
                                                                DiagramAction.UpdateNode,
                                                                ownerActivity));
    }

    /// <summary>
    /// Removes a child-task parameter and its child task from fromState; other parameter kinds are
    /// ignored.
    /// </summary>
    private void RemoveParameter(WorkflowSequenceState fromState, Guid parameterId, IDispatcher dispatcher)
    {
        ActivityParameterState? parameter = fromState.ParametersContainer.GetByKey(parameterId);
        if (parameter is not ActivityParameterState.ChildTaskInfo childParameter)
        {
            return;
        }

        // The owner lookup runs before the child task check and throws InvalidOperationException
        // if no activity lists the parameter.
        ActivityState ownerActivity = fromState.ActivitiesContainer.ById.First(p => p.Value.ParameterIds.Contains(parameterId)).Value;
        // If the child task is already gone, the method returns and the parameter is not removed.
        ActivityState? childTask = fromState.ActivitiesContainer.GetByKey(childParameter.ChildTaskGuid);
        if (childTask is null)
        {
            return;
        }

        // The parameter is detached first, then the child task is removed by id from that result.
        WorkflowCanvasActions.RemoveParameterAction removeParameterAction = new(ownerActivity.Id, parameter);
        WorkflowSequenceState stateWithRemovedParameter = WorkflowSequenceParametersReducers.
                                                         ReduceRemoveParameterAction(fromState, removeParameterAction);

        // A one-element id collection reuses the bulk removal reducer.
        WorkflowCanvasActions.BulkRemoveActivityByIdAction removeActivityAction = new([childParameter.ChildTaskGuid]);
        WorkflowSequenceState newWorkflowState = WorkflowSequenceActivitiesReducers.ReduceBulkRemoveActivityByIdAction(
                                                         stateWithRemovedParameter, removeActivityAction);

        // The owner is read from fromState before the removal and is sent as DataAction so the
        // handler redraws it.
        dispatcher.Dispatch(new WorkflowCanvasActions.
                                WorkflowCanvasStateUpdateAction(newWorkflowState,
                                                                DiagramAction.UpdateNode,
                                                                ownerActivity));
    }
}
