/*
 * Keeps a rolling log of workflow events for the status line. It subscribes to the activity
 * status, workflow status and error actions. Each handler builds a log entry, appends it through
 * AddLogEntry, which keeps only the newest 25 entries, and then calls StateHasChanged so the list
 * re-renders. The expanded and critical-error flags are read from the form state, and expanding
 * the line is requested by dispatching a toggle action.
 */
using Master.Store.WorkflowCanvasUseCase;
using Master.Store.WorkflowCanvasUseCase.Models;
using Master.Store.WorkflowFormUseCase;
using Fluxor;
using Fluxor.Blazor.Web.Components;
using EVVIVIO.Master.Workflows.Contracts.Models;
using System.Linq;
using Master.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.Extensions.Localization;

namespace Master.Pages.Workflows.Components.Canvas;

public partial class WorkflowStatusLine : FluxorComponent
{
	[Inject]
	private IFileVersionProvider FileVersionProvider { get; set; }

    [Inject]
	private IStateSelection<WorkflowSequenceState, WorkflowStatuses> StatusSelection { get; set; }

	[Inject] 
	protected IStringLocalizer<SharedResource> Localizer { get; set; }

	[Inject]
	private IDispatcher Dispatcher { get; set; }

	[Inject]
	private IState<WorkflowFormState> FormState { get; set; }
    
    [Inject]
    private IState<WorkflowSequenceState> SequenceState { get; set; }
	
	/// <summary>
	/// Ordered oldest first; AddLogEntry trims it to at most MAX_LOG_ENTRIES items.
	/// </summary>
	private readonly List<WorkflowLogEntry> _logBuffer = new();
	private const int MAX_LOG_ENTRIES = 25;

	/// <summary>
	/// One log row; only the fields that apply to its EventType are set, and the others stay null.
	/// </summary>
	private record WorkflowLogEntry
	{
		public DateTime Timestamp { get; init; }
		public WorkflowLogEventType EventType { get; init; }
		public long? WorkflowSchemaId { get; init; }
		public Guid? WorkflowInstanceId { get; init; }
		public Guid? ActivityId { get; init; }
		public ActivityStatuses? ActivityStatus { get; init; }
		public WorkflowStatuses? WorkflowStatus { get; init; }
		public string Message { get; init; } = string.Empty;
	}
	
	private enum WorkflowLogEventType
	{
		ActivityStateChanged,
		WorkflowStateChanged,
        
        Error
	}
    
    /// <summary>
    /// Size value for the log list: "100%" while there are no entries, and "150px" once any entry
    /// exists.
    /// </summary>
    private string EmptyBufferListModifier => _logBuffer.Count == 0 ? "100%" : "150px";

    private bool IsStatusLineExpanded => FormState.Value.ExpandedStatusLine;
    private bool IsCriticalErrorOccurred => FormState.Value.CriticalErrorOccurred;

    protected override void OnInitialized()
	{
		base.OnInitialized();
		
		// Narrows the selection to the workflow status, so subscribers are notified only when that
		// value changes.
		StatusSelection.Select(x => x.WorkflowStatus);
		
		// Handlers receive the dispatched action itself rather than the state that results from
		// it.
		SubscribeToAction<WorkflowCanvasActions.UpdateActivityExecutingStatusAction>(OnActivityStateChanged);
		SubscribeToAction<WorkflowCanvasActions.UpdateWorkflowExecutingStatusAction>(OnWorkflowStateChanged);
        SubscribeToAction<WorkflowCanvasActions.ErrorOccurredAction>(OnError);
	}

	private void OnActivityStateChanged(WorkflowCanvasActions.UpdateActivityExecutingStatusAction action)
	{
		// Only states flagged as current produce entries, and null values fail the check. For
		// example, an action with three states, one of them current, adds one entry.
		foreach (var (step, transitionResult) in action.States.Where(x => x.Value?.IsCurrent == true))
		{
			// Activities missing from the sequence state or mapped to null are skipped, because
			// the message needs the activity's name.
			if (SequenceState.Value.ActivitiesContainer.ById.TryGetValue(step, out var activityState) &&
			    activityState != null)
				AddLogEntry(new WorkflowLogEntry
				{
					Timestamp = DateTime.Now,
					EventType = WorkflowLogEventType.ActivityStateChanged,
					WorkflowSchemaId = action.WorkflowSchemaId,
					WorkflowInstanceId = action.WorkflowInstanceId,
					ActivityId = step,
					ActivityStatus = transitionResult.Status,
					Message = Localizer["ActivityStatusChangedLogMessage", activityState.Name, transitionResult.Status]
				});
		}

		// Re-renders even when no entry was added.
		StateHasChanged();
	}

	private void OnWorkflowStateChanged(WorkflowCanvasActions.UpdateWorkflowExecutingStatusAction action)
	{
		// Uses the action's timestamp converted to local time, or the current local time when the
		// action has none.
		AddLogEntry(new WorkflowLogEntry
		{
			Timestamp = action.Timestamp?.ToLocalTime() ?? DateTime.Now,
			EventType = WorkflowLogEventType.WorkflowStateChanged,
			WorkflowSchemaId = action.WorkflowSchemaId,
			WorkflowInstanceId = action.WorkflowInstanceId,
			WorkflowStatus = action.Status,
			Message = Localizer["WorkflowStatusChangedLogMessage", action.Status]
		});
        
		StateHasChanged();
	}

	private void OnError(WorkflowCanvasActions.ErrorOccurredAction action)
	{
		AddLogEntry(new WorkflowLogEntry
		{
			Timestamp = DateTime.Now,
			EventType = WorkflowLogEventType.Error,
			WorkflowSchemaId = action.WorkflowSchemaId,
			WorkflowInstanceId = action.WorkflowInstanceId,
			ActivityId = action.ActivityId,
			Message = action.Message ?? Localizer["UnhandlesWorkflowException"]
		});
        
		StateHasChanged();
	}

	private void AddLogEntry(WorkflowLogEntry entry)
	{
		_logBuffer.Add(entry);

        // Each call adds one entry, so removing one item keeps the count at 25 or fewer. Adding a
        // 26th entry drops the entry at index 0, which is the oldest.
        if (_logBuffer.Count > MAX_LOG_ENTRIES)
            _logBuffer.RemoveAt(0);
        
        //without state has changed it will not work
	}

	private Task Expand()
	{
		// The toggle goes through the store; IsStatusLineExpanded shows the change once FormState
		// updates.
		Dispatcher.Dispatch(new WorkflowFormActions.ToggleStatusLineAction());
        
        return Task.CompletedTask;
	}
	
	/// <summary>
	/// The default arm covers enum values outside the three named cases.
	/// </summary>
	private string GetEventTypeBadgeClass(WorkflowLogEventType eventType) =>
		eventType switch
		{
			WorkflowLogEventType.ActivityStateChanged => "bg-info",
			WorkflowLogEventType.WorkflowStateChanged => "bg-primary",
			WorkflowLogEventType.Error => "bg-primary",
			_ => "bg-secondary"
		};

	/// <summary>
	/// Labels are localized; any value without a case falls back to the enum member's name.
	/// </summary>
	private string GetEventTypeLabel(WorkflowLogEventType eventType) =>
		eventType switch
		{
			WorkflowLogEventType.ActivityStateChanged => Localizer["Activity"],
			WorkflowLogEventType.WorkflowStateChanged => Localizer["Workflow"],
			WorkflowLogEventType.Error => Localizer["Workflow"],
			_ => eventType.ToString()
		};
}
