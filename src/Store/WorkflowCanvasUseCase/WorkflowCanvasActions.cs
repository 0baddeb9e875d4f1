/*
 * Defines the messages that the workflow canvas store dispatches, as records nested in one class.
 * Records that derive from RestorableAction pass a DiagramAction kind and a Guid to their base,
 * which names the element a history entry concerns. The other records carry only their data. The
 * undo, redo and history-update records at the end relate to that history.
 */
using Master.Services.WorkflowsUI.Diagram;
using Master.Store.Enums;
using Master.Store.WorkflowCanvasUseCase.Models;
using Master.Store.WorkflowCanvasUseCase.Models.ParameterDefinitions;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Workflows;
using EVVIVIO.Master.Workflows.Contracts.Models;

namespace Master.Store.WorkflowCanvasUseCase;

public class WorkflowCanvasActions
{
	/// <summary>
	/// PushToHistory defaults to true. Derived records that do not expose it, such as
	/// UpdateActivityPositionAction or AddParameterAction, always leave it true.
	/// </summary>
	public record RestorableAction(DiagramAction DiagramAction, Guid ActionId, bool PushToHistory = true);

	public record AddActivityAction(ActivityState NewActivity);

	/// <summary>
	/// The history id is taken from ActivityCreationResult.Activity.Id, so a null Activity fails
	/// inside the base constructor call.
	/// </summary>
	public record AddActivityFromDefinitionAction(ActivityState.ActivityCreationResult ActivityCreationResult) : RestorableAction(DiagramAction.AddNode, ActivityCreationResult.Activity.Id);
	/// <summary>
	/// Activity.Id is read while the base constructor call runs, so a null Activity fails at
	/// construction.
	/// </summary>
	public record CascadeRemoveActivityAction(ActivityState Activity) : RestorableAction(DiagramAction.RemoveNode, Activity.Id);

	/// <summary>
	/// The caller's PushToHistory is forwarded to the base, so a removal can be dispatched without
	/// creating a history entry.
	/// </summary>
	public record CascadeRemoveActivityByIdAction(Guid ActivityId, bool PushToHistory = true) : RestorableAction(DiagramAction.RemoveNode, ActivityId, PushToHistory);

	public record BulkRemoveActivityByIdAction(List<Guid> ActivityIds);

	/// <summary>
	/// The whole ActivityState travels in the message, with its Id used as the history key under
	/// UpdateNode.
	/// </summary>
	public record FullUpdateActivityAction(ActivityState Activity, bool PushToHistory = true) : RestorableAction(DiagramAction.UpdateNode, Activity.Id, PushToHistory);

	public record UpdateActivityPositionAction(Guid ActivityId, BlockPosition NewPosition) : RestorableAction(DiagramAction.UpdateNodePosition, ActivityId);

	/// <summary>
	/// States maps each Guid to an UpdatedActivityStatus. Only the Status and IsCurrent flag are
	/// given per entry, with no position or parameter data.
	/// </summary>
	public record UpdateActivityExecutingStatusAction(
		long WorkflowSchemaId,
		Guid WorkflowInstanceId,
		Dictionary<Guid, UpdatedActivityStatus> States);

	public record UpdatedActivityStatus(ActivityStatuses Status, bool IsCurrent);

	/// <summary>
	/// The history entry is keyed by the parameter's Id, not by ParentActivityId.
	/// </summary>
	public record AddParameterAction(Guid ParentActivityId, ActivityParameterState Parameter) : RestorableAction(
		DiagramAction.AddNodeParameter, Parameter.Id);

	/// <summary>
	/// Like AddParameterAction, the history entry uses Parameter.Id, so a null Parameter fails at
	/// construction.
	/// </summary>
	public record RemoveParameterAction(Guid ParentActivityId, ActivityParameterState Parameter) : RestorableAction(
		DiagramAction.RemoveNodeParameter, Parameter.Id);

	public record BulkAddParametersAction(
		Guid ParentActivityId,
		IEnumerable<ActivityParameterState> Parameters);

	public record BulkUpdateParametersAction(
		Guid ParentGuid,
		IEnumerable<ActivityParameterState> Parameters);

	public record BulkRemoveParametersAction(
		Guid ParentGuid,
		IEnumerable<Guid> ParameterIds);

	public record BulkAddResultsAction(ActivityState ParentActivity, List<ActivityResultState> Results);

	public record BulkRemoveResultsAction(ActivityState ParentActivity, List<ActivityResultState> Results);

	public record BulkAddPortsAction(Guid ParentActivityId, List<ActivityPortState> Ports);

	public record AddLinkAction(LinkState LinkState);

	/// <summary>
	/// Id serves both as the link to remove and as the history key.
	/// </summary>
	public record RemoveLinkAction(Guid Id, bool PushToHistory = true) : RestorableAction(DiagramAction.RemoveLink, Id,
		PushToHistory);

	/// <summary>
	/// Unlike UpdateLinkTargetAction, this record is not restorable and adds nothing to history.
	/// </summary>
	public record UpdateLinkSourceAction(
		Guid Id,
		Guid SourceGuid,
		Guid SourcePortGuid,
		string SourcePortName);

	/// <summary>
	/// Setting the target is recorded under DiagramAction.AddLink with the link's Id. In history, a
	/// link counts as added at this step.
	/// </summary>
	public record UpdateLinkTargetAction(
		Guid Id,
		Guid TargetGuid,
		Guid TargetPortGuid,
		string TargetPortName) : RestorableAction(DiagramAction.AddLink, Id);

	public record BulkRemoveLinksAction(List<Guid> Links);

	public record AddActivityLinkAction(Guid ActivityId, Guid LinkId);

	public record FetchWorkflowByIdAction(long? Id);

	public record FetchWorkflowResultAction(in WorkflowSequenceState WorkflowSequenceState);

	public record InitializeWorkflowFromStateAction(in WorkflowSequenceState WorkflowSequenceState);

	public record DiagramInitializationFinishedAction;

	public record CreateWorkflowAction(WorkflowModelNew Model);
	public record CreateWorkflowResultAction(long? Id, SaveWorkflowResultAction result);

	public record UpdateWorkflowAction(WorkflowModelEdit Model, bool NeedRunWorkflowAfterSuccessSave = false);

	public record UpdateWorkflowResultAction(long? Id, SaveWorkflowResultAction result);

	public record UpdateWorkflowExecutingStatusAction(
		long WorkflowSchemaId,
		Guid WorkflowInstanceId,
		WorkflowStatuses Status,
		DateTime? Timestamp);

	public record ShowModalDialogAction(string Message);

	public record RunUnsavedWorkflowAttemptAction(bool HasUnsavedChanges);

	public record UpdateWorkflowGoToStartAction;

	public record UpdateWorkflowZoomAction(double NewZoom);

	public record UpdateWorkflowZoomScrollAction(double NewZoom);

	public record ErrorOccurredAction(
		long? WorkflowSchemaId,
		Guid? WorkflowInstanceId,
		Guid? ActivityId,
		Exception Exception,
		string Message)
	{
		/// <summary>
		/// Message comes from Exception?.Message, so a null Exception gives a null Message rather
		/// than throwing.
		/// </summary>
		public ErrorOccurredAction(long? WorkflowSchemaId, Guid? WorkflowInstanceId, Guid? ActivityId, Exception Exception) : this(WorkflowSchemaId,
			WorkflowInstanceId, ActivityId, Exception, Exception?.Message)
		{
		}

		/// <summary>
		/// For errors with only text, Exception is set to null.
		/// </summary>
		public ErrorOccurredAction(long? WorkflowSchemaId, Guid? WorkflowInstanceId, Guid? ActivityId,
			string Message) : this(WorkflowSchemaId, WorkflowInstanceId, ActivityId, null, Message)
		{
		}
	}

	public record WorkflowCanvasStateUndoAction;
	public record WorkflowCanvasStateRedoAction;
	/// <summary>
	/// DataAction defaults to null when no extra payload accompanies the state and its
	/// DiagramAction kind.
	/// </summary>
	public record WorkflowCanvasStateUpdateAction(WorkflowSequenceState State, DiagramAction Action, object DataAction = null);

	/// <summary>
	/// CanUndo and CanRedo are passed as two separate flags.
	/// </summary>
	public record WorkflowCanvasStateHistoryUpdateAction(bool CanUndo, bool CanRedo);
}
