/*
 * Adds keyboard shortcuts to a diagram: Delete runs the library's default delete-selection action,
 * Ctrl+C copies selected activity nodes from the Fluxor workflow state into a private buffer, and
 * Ctrl+V rebuilds them with new ids through dispatched actions. Each key event becomes a
 * modifier-plus-key string that is looked up in a dictionary of actions. Copying takes an
 * activity's parameters, results and ports, and recursively the child activities that its
 * ChildTaskInfo parameters point to. Pasting rebuilds that tree with children first, then the
 * parent, then adds one ChildTaskInfo parameter per new child. Start activities are skipped, and
 * the buffer stays after a paste, so each paste makes another set of copies.
 */
using Blazor.Diagrams.Core;
using Blazor.Diagrams.Core.Behaviors;
using Blazor.Diagrams.Core.Events;
using Blazor.Diagrams.Core.Models;
using Blazor.Diagrams.Core.Models.Base;
using Blazor.Diagrams.Core.Positions;
using Blazor.Diagrams.Core.Utils;
using Fluxor;
using Master.Models.Workflows.Diagrams.Models;
using Master.Services.WorkflowsUI.Diagram;
using Master.Store.WorkflowCanvasUseCase;
using Master.Store.WorkflowCanvasUseCase.Models;
using Master.Store.WorkflowCanvasUseCase.Models.ParameterDefinitions;
using EVVIVIO.Master.Workflows.Activities;
using EVVIVIO.Master.Workflows.Contracts.Models;

namespace Master.Models.Workflows.Diagrams.Behaviors;

public class CustomKeyboardShortcutsBehavior : Behavior
{
    /// <summary>
    /// Keys are strings built by KeysUtils.GetStringRepresentation from the modifiers and the key,
    /// so each key combination maps to at most one action.
    /// </summary>
    private readonly Dictionary<string, Func<Diagram, ValueTask>> _shortcuts;
    private readonly IDispatcher _dispatcher;
    private readonly IState<WorkflowSequenceState> _sequenceState;
    private readonly ILogger<IWorkflowDiagramService> _logger;

    /// <summary>
    /// Stays null until the first copy that finds a selected activity node, and each copy replaces
    /// it rather than adding to it.
    /// </summary>
    private List<CopiedActivityData>? ClipboardBuffer;

    public CustomKeyboardShortcutsBehavior(Diagram diagram, IDispatcher dispatcher, IState<WorkflowSequenceState> sequenceState, ILogger<IWorkflowDiagramService> logger) : base(diagram)
    {
        _dispatcher = dispatcher;
        _sequenceState = sequenceState;
        _logger = logger;
        _shortcuts = new Dictionary<string, Func<Diagram, ValueTask>>();

        SetShortcut("Delete", ctrl: false, shift: false, alt: false, action: KeyboardShortcutsDefaults.DeleteSelection);
        SetShortcut("C", ctrl: true, shift: false, alt: false, action: _ => this.CopySelection());
        SetShortcut("V", ctrl: true, shift: false, alt: false, action: _ => this.PasteSelection());

        // Dispose removes this handler; until then the diagram keeps calling into this behavior on
        // every key press.
        Diagram.KeyDown += OnDiagramKeyDown;
    }

    public void SetShortcut(string key, bool ctrl, bool shift, bool alt, Func<Diagram, ValueTask> action)
    {
        var shortcut = KeysUtils.GetStringRepresentation(ctrl, shift, alt, key);
        // Registering the same key and modifiers again replaces the earlier action instead of
        // adding a second one.
        _shortcuts[shortcut] = action;
    }

    public bool RemoveShortcut(string key, bool ctrl, bool shift, bool alt)
    {
        var shortcut = KeysUtils.GetStringRepresentation(ctrl, shift, alt, key);
        // Returns false when no action was registered for that combination.
        return _shortcuts.Remove(shortcut);
    }

    public override void Dispose()
    {
        Diagram.KeyDown -= OnDiagramKeyDown;
        GC.SuppressFinalize(this);
    }

    // Handle Async void exception through own wrapper
    private async void OnDiagramKeyDown(KeyboardEventArgs e)
    {
        // The action is awaited inside the try, so an exception from an async shortcut is logged
        // here rather than escaping the async void handler.
        try
        {
            // Built with the custom helper so that C and V match by physical key code, while other
            // keys use the reported key value.
            var shortcut = KeysUtilsCustom.GetStringRepresentation(e);
            if (_shortcuts.TryGetValue(shortcut, out var action))
            {
                await action(Diagram);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Exception OnDiagramKeyDown");
        }
    }

    private ValueTask CopySelection()
    {
        // Only activity nodes take part; other node types in a selection are ignored.
        var selectedNodes = Diagram.Nodes
            .OfType<ActivityNodeModelBase>()
            .Where(n => n.Selected)
            .ToList();

        if (selectedNodes.Count == 0)
        {
            return ValueTask.CompletedTask;
        }

        var tempClipboard = new List<CopiedActivityData>();

        foreach (var node in selectedNodes)
        {
            var data = GetDataForCopy(node.ActivityId);
            if (data is not null)
            {
                tempClipboard.Add(data);
            }
        }

        // An empty list is still stored, so copying a selection that holds only the start activity
        // makes later pastes do nothing.
        ClipboardBuffer = tempClipboard;

        return ValueTask.CompletedTask;
    }

    private ValueTask PasteSelection()
    {
        // Duplicate Z-Index issue is handled through DuplicateZIndexedModelOrderBehavior

        double getOffset() => 50 + Random.Shared.Next(-10, 40);

        // getOffset returns 50 plus a value from -10 to 39, so each offset lies between 40 and 89.
        if (ClipboardBuffer is null || ClipboardBuffer.Count == 0)
        {
            return ValueTask.CompletedTask;
        }

        // randomize each time it's called.
        var offsetX = getOffset();
        // One X and Y offset is shared by every pasted root, which keeps their layout relative to
        // each other; each paste draws new values, so repeated pastes land in different spots.
        var offsetY = getOffset();

        foreach (var data in ClipboardBuffer)
        {
            AddActivityCopy(data, offsetX, offsetY);
        }

        return ValueTask.CompletedTask;
    }

    private CopiedActivityData? GetDataForCopy(Guid activityId)
    {
        // Returns null for an activity that is no longer in the state, and that activity is then
        // left out of the copy.
        var activity = _sequenceState.Value.ActivitiesContainer.GetByKey(activityId);

        if (activity is null || activity.UniqueName == typeof(StartActivity).FullName)
        {
            return null;
        }

        // Ids whose entries are missing from the state are filtered out instead of failing the
        // copy.
        var parameters = activity.ParameterIds
            .Select(pId => _sequenceState.Value.ParametersContainer.GetByKey(pId))
            .Where(p => p is not null)
            .ToList()!;

        var results = activity.ResultIds
            .Select(rId => _sequenceState.Value.ResultContainer.GetByKey(rId))
            .Where(r => r is not null)
            .ToList()!;

        var ports = activity.PortIds
            .Select(portId => _sequenceState.Value.PortsContainer.GetByKey(portId))
            .Where(p => p is not null)
            .ToList()!;

        var children = new Dictionary<Guid, CopiedActivityData>();
        // Each child task is copied through the same method, so nested children are gathered to
        // any depth; a child that is missing or is a start activity is left out.
        foreach (var childTaskInfo in parameters.OfType<ActivityParameterState.ChildTaskInfo>())
        {
            var childData = GetDataForCopy(childTaskInfo.ChildTaskGuid);
            if (childData is not null)
            {
                children[childTaskInfo.ChildTaskGuid] = childData;
            }
        }

        // Children are keyed by the original child id, which is how AddActivityCopy finds them
        // from the ChildTaskInfo parameters.
        return new CopiedActivityData(activity, parameters!, results!, ports!) { Children = children };
    }

    private Guid AddActivityCopy(CopiedActivityData copied, double offsetX, double offsetY)
    {
        var newActivityId = Guid.NewGuid();

        var newParameterIds = new List<Guid>();
        var newResultIds = new List<Guid>();
        var newPortIds = new List<Guid>();

        // Ids of the new child copies; they are attached to the parent only after the parent
        // itself has been dispatched.
        var hiddenActivityIds = new List<Guid>();

        #region Parameters recreation
        var parameters = new List<ActivityParameterState>();
        foreach (var parameter in copied.Parameters)
        {
            // A ChildTaskInfo is not copied as it stands because it points at the original child;
            // the child is copied at zero offset instead and gets a new parameter later. If the
            // child is not in Children, the parameter is dropped.
            if (parameter is ActivityParameterState.ChildTaskInfo childTaskInfo)
            {
                var originalChildTaskGuid = childTaskInfo.ChildTaskGuid;
                if (copied.Children.TryGetValue(originalChildTaskGuid, out var originalChildTask))
                {
                    var newChildTaskGuid = AddActivityCopy(originalChildTask, 0, 0);
                    hiddenActivityIds.Add(newChildTaskGuid);
                }
            }
            else
            {
                var newParamId = Guid.NewGuid();
                newParameterIds.Add(newParamId);

                // Copy data, update ID, meaningfully copy.
                ActivityParameterState parameterCopy = parameter with
                {
                    Id = newParamId
                };

                // The with-copy keeps every value of the parameter and changes only its id.
                parameters.Add(parameterCopy);
            }
        }
        #endregion

        #region Results recreation
        // ToList runs the lambda at once, so newResultIds is filled, in result order, before the
        // activity that lists those ids is built.
        var results = copied.Results.Select(r =>
        {
            var newResId = Guid.NewGuid();
            newResultIds.Add(newResId);

            var resultCopy = r with
            {
                Id = newResId
            };

            return resultCopy;
        }).ToList();
        #endregion

        #region Ports recreation
        // Ports are rebuilt from their alignment and outcome alone, each with a new id.
        var ports = copied.Ports.Select(p =>
        {
            var newPortId = Guid.NewGuid();
            newPortIds.Add(newPortId);

            var portCopy = new ActivityPortState(newPortId, p.PortAlignment, p.Outcome);

            return portCopy;
        }).ToList();
        #endregion

        #region Activity recreation
        // Recreate the main activity state
        var activity = new ActivityState(
            copied.Activity.Name,
            copied.Activity.UniqueName,
            copied.Activity.Description,
            ActivityStatuses.Ready,
            copied.Activity.UiGroup,
            copied.Activity.BlockType,
            new BlockPosition(
                copied.Activity.Position.CoordinateX + offsetX,
                copied.Activity.Position.CoordinateY + offsetY),
            newParameterIds,
            newResultIds,
            newPortIds,
            copied.Activity.IsHidden)
        {
            Id = newActivityId
        };

        // The copy starts with Ready status and moves by the offset: a source at (100, 200) with
        // offsets (60, 45) ends at (160, 245), while children shift by zero.
        var activityCreationResult = new ActivityState.ActivityCreationResult(activity, parameters, results, ports);
        #endregion

        var action = new WorkflowCanvasActions.AddActivityFromDefinitionAction(activityCreationResult);

        // Children were dispatched during the parameter loop, so they exist before their parent;
        // the parent must be dispatched before its child parameters are added next.
        _dispatcher.Dispatch(action);

        AddHiddenParametrsToCopiedActivity(newActivityId, hiddenActivityIds);

        // The returned id lets a recursive caller record this copy as a hidden child of its own
        // new activity.
        return newActivityId;
    }

    private void AddHiddenParametrsToCopiedActivity(Guid parentActivityId, List<Guid> hiddenActivityIds)
    {
        foreach (var hiddenActivityId in hiddenActivityIds)
        {
            // If the child cannot be found in the state, the new parameter gets a null Value and
            // DisplayValue.
            var childActivity = _sequenceState.Value.ActivitiesContainer.GetByKey(hiddenActivityId);

            ActivityParameterState.ChildTaskInfo pathInfo = new(new ParameterDisplayMetadata(typeof(ActivityParameterState.ChildTaskInfo), "ChildTask", true, false, null, false))
            {
                Value = childActivity?.Id.ToString(),
                DisplayValue = childActivity?.Name,
            };

            // One AddParameterAction per child; Value holds the child's id as a string and
            // DisplayValue its name.
            var action = new WorkflowCanvasActions.AddParameterAction(parentActivityId, pathInfo);

            _dispatcher.Dispatch(action);
        }
    }

    private static class KeysUtilsCustom
    {
        public static string GetStringRepresentation(KeyboardEventArgs args)
        {
            string key;
            // Code names the physical key, so Ctrl+C and Ctrl+V match even when Key reports
            // another character; other keys such as Delete go by Key.
            switch (args.Code)
            {
                case "KeyC":
                    key = "C";
                    break;

                case "KeyV":
                    key = "V";
                    break;

                default:
                    key = args.Key;
                    break;
            }

            return KeysUtils.GetStringRepresentation(args.CtrlKey, args.ShiftKey, args.AltKey, key);
        }
    }

    /// <summary>
    /// A snapshot of one activity's state taken at copy time, so pasting does not depend on the
    /// original still existing.
    /// </summary>
    private sealed record CopiedActivityData(ActivityState Activity, List<ActivityParameterState> Parameters, List<ActivityResultState> Results, List<ActivityPortState> Ports)
    {
        public Dictionary<Guid, CopiedActivityData> Children { get; init; } = new();
    }
}
