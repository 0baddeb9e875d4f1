/*
 * Shows a workflow's current status and a collapsible log of execution events. It subscribes to
 * three canvas actions (activity status updates, workflow status updates and errors). Each handler
 * turns the action into log entries in a local buffer capped at 25, dropping the oldest first,
 * then re-renders. The header button dispatches a toggle action, and the expanded flag is read
 * back from the form state. The log panel appears when that flag or the critical-error flag is
 * set, listing entries newest first through Virtualize, with an empty-state image and text when
 * there are none.
 */
using EVVIVIO.Master.Workflows.Contracts.Models;
using Fluxor.Blazor.Web.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.Extensions.Localization;
using Master.HtmlHelpers;
using Master.Shared;
using Master.Store.WorkflowCanvasUseCase;
using Master.Store.WorkflowCanvasUseCase.Models;
using Master.Store.WorkflowFormUseCase;

namespace Master.Pages.Workflows.Components.Canvas;

public class WorkflowStatusLine : FluxorComponent
{
	/// <summary>
	/// Upper bound enforced by AddLogEntry, so the buffer never holds more than 25 entries.
	/// </summary>
	private const int MAX_LOG_ENTRIES = 25;
	
	[Inject] private Fluxor.IStateSelection<WorkflowSequenceState, WorkflowStatuses> StatusSelection { get; set; } = null!;
	[Inject] protected IStringLocalizer<SharedResource> Localizer { get; set; } = null!;
	[Inject] private Fluxor.IDispatcher Dispatcher { get; set; } = null!;
	[Inject] private Fluxor.IState<WorkflowFormState> FormState { get; set; } = null!;
	[Inject] private Fluxor.IState<WorkflowSequenceState> SequenceState { get; set; } = null!;
	[Inject] private IFileVersionProvider FileVersionProvider { get; set; } = null!;

	/// <summary>
	/// Kept oldest-first and only in this component instance, not in the store, so it starts empty
	/// and holds only events received after the subscriptions below.
	/// </summary>
	private readonly List<WorkflowLogEntry> _logBuffer = new();

    /// <summary>
    /// Full height when empty lets the empty-state content centre itself; once entries exist the
    /// list gets a fixed 150px height inside the scrolling outer container.
    /// </summary>
    private string EmptyBufferListModifier => _logBuffer.Count == 0 ? "100%" : "150px";

    private bool IsStatusLineExpanded => FormState.Value.ExpandedStatusLine;
	private bool IsCriticalErrorOccurred => FormState.Value.CriticalErrorOccurred;

	protected override void OnInitialized()
	{
		base.OnInitialized();
		
		// Narrows the selection to WorkflowStatus so it reports a change only when that value
		// changes; this value feeds the status label.
		StatusSelection.Select(x => x.WorkflowStatus);
		
		// Subscribe to workflow execution events only
		SubscribeToAction<WorkflowCanvasActions.UpdateActivityExecutingStatusAction>(OnActivityStateChanged);
		// FluxorComponent removes action subscriptions when the component is disposed, so no
		// manual unsubscription is needed.
		SubscribeToAction<WorkflowCanvasActions.UpdateWorkflowExecutingStatusAction>(OnWorkflowStateChanged);
		SubscribeToAction<WorkflowCanvasActions.ErrorOccurredAction>(OnError);
	}

	private void OnActivityStateChanged(WorkflowCanvasActions.UpdateActivityExecutingStatusAction action)
	{
		// Only entries with a non-null value marked IsCurrent are logged. Activities missing from
		// the container, or stored as null, are skipped silently, so an action can add zero
		// entries yet still trigger a re-render.
		foreach (var (activityId, status) in action.States.Where(x => x.Value is { IsCurrent: true }))
		{
			if (SequenceState.Value.ActivitiesContainer.ById.TryGetValue(activityId, out var activity) && activity is not null)
			{
				AddLogEntry(new WorkflowLogEntry
				{
					Timestamp = DateTime.Now,
					EventType = WorkflowLogEventType.ActivityStateChanged,
					WorkflowSchemaId = action.WorkflowSchemaId,
					WorkflowInstanceId = action.WorkflowInstanceId,
					ActivityId = activityId,
					ActivityStatus = status.Status,
					Message = Localizer["ActivityStatusChangedLogMessage", activity.Name, status.Status]
				});
			}
		}
		
		StateHasChanged();
	}

	private void OnWorkflowStateChanged(WorkflowCanvasActions.UpdateWorkflowExecutingStatusAction action)
	{
		// Prefers the action's own timestamp, converted to local time, and falls back to now when
		// it is absent; the other handlers always stamp with now.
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
	    // When the action carries no message, a localized generic text is used instead, so Message
	    // is never null here.
	    AddLogEntry(
		    new WorkflowLogEntry
		    {
			    Timestamp = DateTime.Now,
			    EventType = WorkflowLogEventType.Error,
			    WorkflowSchemaId = action.WorkflowSchemaId,
			    WorkflowInstanceId = action.WorkflowInstanceId,
			    ActivityId = action.ActivityId,
			    ActivityStatus = null,
			    Message = action.Message ?? Localizer["UnhandlesWorkflowException"]
		    });

		StateHasChanged();
	}
	
	/// <summary>
	/// Append first, then trim: adding a 26th entry makes the count 26, which exceeds 25, so index
	/// 0 (the oldest) is removed and the count returns to 25.
	/// </summary>
	private void AddLogEntry(WorkflowLogEntry entry)
	{
		_logBuffer.Add(entry);

		if (_logBuffer.Count > MAX_LOG_ENTRIES)
			_logBuffer.RemoveAt(0);
	}

	/// <summary>
	/// Returns a completed task to fit the Func&lt;Task&gt; callback overload. The panel opens only
	/// after the reducer updates the form state and that change re-renders the component.
	/// </summary>
	private Task Expand()
	{
		Dispatcher.Dispatch(new WorkflowFormActions.ToggleStatusLineAction());
		return Task.CompletedTask;
	}

	/// <summary>
	/// The default arm covers any value outside the three named event types.
	/// </summary>
	private string GetEventTypeBadgeClass(WorkflowLogEventType eventType)
	{
		return eventType switch
		{
			WorkflowLogEventType.ActivityStateChanged => "bg-info",
			WorkflowLogEventType.WorkflowStateChanged => "bg-primary",
			WorkflowLogEventType.Error => "bg-primary",
			_ => "bg-secondary"
		};
	}

	/// <summary>
	/// Errors share the workflow label; any other value falls back to the enum name.
	/// </summary>
	private string GetEventTypeLabel(WorkflowLogEventType eventType)
	{
		return eventType switch
		{
			WorkflowLogEventType.ActivityStateChanged => Localizer["Activity"],
			WorkflowLogEventType.WorkflowStateChanged => Localizer["Workflow"],
			WorkflowLogEventType.Error => Localizer["Workflow"],
			_ => eventType.ToString()
		};
	}

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenElement(0, "div");
		builder.AddAttribute(1, "class", "d-flex flex-column gap-2 align-items-start h-100");

		builder.OpenElement(3, "div");
		builder.AddAttribute(4, "class", "d-flex flex-row gap-2 align-items-center");

		builder.OpenElement(6, "button");
		builder.AddAttribute(7, "class", "btn rounded-2 p-1 border border-0");
		builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Expand));

		builder.OpenElement(10, "img");
		builder.AddAttribute(11, "src", FileVersionProvider.AddAutoVersion("/Images/Workflows/StatusLine/SmallChevronUp.svg"));
		builder.AddAttribute(12, "class", IsStatusLineExpanded ? "status-line__expand-icon_activated" : "status-line__expand-icon");
		builder.AddAttribute(13, "alt", "x");
		builder.CloseElement();

		builder.CloseElement();

		builder.OpenComponent<WorkflowStatusLabel>(16);
		builder.AddComponentParameter(17, "WorkflowStatus", StatusSelection.Value);
		builder.CloseComponent();

		builder.CloseElement();

		// A critical error forces the log panel open even when the user has not expanded it.
		if (IsStatusLineExpanded || IsCriticalErrorOccurred)
		{
			builder.OpenElement(18, "div");
			builder.AddAttribute(19, "class", "flex-grow-1 overflow-auto w-100");

			builder.OpenElement(21, "div");
			builder.AddAttribute(22, "class", "d-flex flex-column gap-1");
			builder.AddAttribute(23, "style", "height: " + EmptyBufferListModifier);

			builder.OpenComponent<Virtualize<WorkflowLogEntry>>(25);
			// A reversed copy is built on each render so the newest entry comes first while the
			// buffer itself stays oldest-first for trimming.
			builder.AddComponentParameter(26, "Items", _logBuffer.AsEnumerable().Reverse().ToList());
			builder.AddComponentParameter(27, "ItemContent", (RenderFragment<WorkflowLogEntry>)(entry => entryBuilder =>
			{
				entryBuilder.OpenElement(28, "div");
				entryBuilder.AddAttribute(29, "class", "d-flex flex-column gap-0 pb-2 border-bottom");

				entryBuilder.OpenElement(31, "div");
				entryBuilder.AddAttribute(32, "class", "d-flex flex-row gap-2 align-items-center");

				entryBuilder.OpenElement(34, "span");
				entryBuilder.AddAttribute(35, "class", "text-muted small");
				// Only the time of day is shown, so entries from different days are not
				// distinguished.
				entryBuilder.AddContent(37, entry.Timestamp.ToString("HH:mm:ss"));
				entryBuilder.CloseElement();

				entryBuilder.OpenElement(39, "span");
				entryBuilder.AddAttribute(40, "class", "badge " + GetEventTypeBadgeClass(entry.EventType));
				entryBuilder.AddContent(42, GetEventTypeLabel(entry.EventType));
				entryBuilder.CloseElement();

				entryBuilder.CloseElement();

				entryBuilder.OpenElement(44, "span");
				// Only error entries get the error styling; other messages get an empty class.
				entryBuilder.AddAttribute(45, "class", entry.EventType == WorkflowLogEventType.Error ? "status-line__error" : "");
				entryBuilder.AddContent(47, entry.Message);
				entryBuilder.CloseElement();

				entryBuilder.OpenElement(49, "div");
				entryBuilder.AddAttribute(50, "class", "text-muted small");
				entryBuilder.OpenElement(52, "span");
				entryBuilder.AddContent(54, (string)Localizer["WorkflowId"]);
				entryBuilder.AddContent(55, ": ");
				entryBuilder.AddContent(56, entry.WorkflowSchemaId);
				entryBuilder.CloseElement();
				entryBuilder.CloseElement();

				entryBuilder.CloseElement();
			}));
			// Virtualize renders this when Items is empty, which is the only case where the 100%
			// height applies.
			builder.AddComponentParameter(57, "EmptyContent", (RenderFragment)(emptyBuilder =>
			{
				emptyBuilder.OpenElement(58, "div");
				emptyBuilder.AddAttribute(59, "class", "h-100 d-flex flex-column align-items-center justify-content-center text-muted p-4");

				emptyBuilder.OpenElement(61, "img");
				emptyBuilder.AddAttribute(62, "src", FileVersionProvider.AddAutoVersion("/Images/Workflows/StatusLine/EmptyLogs.svg"));
				emptyBuilder.AddAttribute(63, "class", "mb-3");
				emptyBuilder.AddAttribute(64, "alt", "No logs");
				emptyBuilder.CloseElement();

				emptyBuilder.OpenElement(67, "p");
				emptyBuilder.AddAttribute(68, "class", "mb-0");
				emptyBuilder.AddContent(70, (string)Localizer["NoLogsAvailable"]);
				emptyBuilder.CloseElement();

				emptyBuilder.CloseElement();
			}));
			builder.CloseComponent();

			builder.CloseElement();
			builder.CloseElement();
		}

		builder.CloseElement();
	}

	/// <summary>
	/// An immutable row built by the handlers; the row template reads Timestamp, EventType, Message
	/// and WorkflowSchemaId.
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
}
