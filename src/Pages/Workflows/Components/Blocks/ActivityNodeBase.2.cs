/*
 * Renders one activity node on the workflow diagram from the Fluxor state entry for that node's
 * activity. On initialization it narrows the injected selection to the activity whose ID matches
 * the node, copies the node's ports into a read-only list, and subscribes to the node's Changed
 * event so the component re-renders. Disposal removes that subscription. The CSS string is built
 * from the selected activity's group, block type and execution status, and from the node's
 * selection flag.
 */
#region usings

using Fluxor;
using Fluxor.Blazor.Web.Components;
using Blazor.Diagrams.Core.Models;
using Blazor.Diagrams.Core.Models.Base;
using Microsoft.AspNetCore.Components;
using Master.Models.Workflows.Diagrams.Models;
using Master.Services.WorkflowsUI.Diagram;
using Master.Store.WorkflowCanvasUseCase;
using Master.Store.WorkflowCanvasUseCase.Models;
using EVVIVIO.Master.Workflows.Contracts.Models;
using EVVIVIO.Master.Workflows.Contracts.Models.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Master.Services.WorkflowsUI.Serializer;
using Microsoft.Extensions.Localization;
using Master.Shared;

#endregion

namespace Master.Pages.Workflows.Components.Blocks;

public class ActivityNodeBase : FluxorComponent
{
    [Parameter, EditorRequired] public ActivityNodeModelBase Node { get; set; } = null!;

    [Inject] protected IState<WorkflowSequenceState> SequenceState { get; set; } = null!;
    [Inject] protected IStateSelection<WorkflowSequenceState, ActivityState> NodeState { get; set; } = null!;

    [Inject] protected IStringLocalizer<SharedResource> Localizer { get; set; } = null!;

    protected IReadOnlyList<ActivityPortModel> NodePorts { get; set; } = null!;

    /// <summary>
    /// For example, a selected node with MultiResultsTransitions and status Failed gets
    /// "activity-node group-&lt;group&gt; activity-node--conditional activity-node_failed
    /// activity-node_selected"; any other status adds an empty segment between spaces.
    /// </summary>
    protected string NodeCss => $"activity-node group-{NodeState.Value.UiGroup.ToString().ToLower()}{(NodeState.Value.BlockType is PortCompositions.MultiResultsTransitions ? " activity-node--conditional" : "")} {(NodeState.Value.ExecutionStatus switch
    {
        ActivityStatuses.InProgress => "activity-node_in_progress",
        ActivityStatuses.Success => "activity-node_succeed",
        ActivityStatuses.Blocked => "activity-node_blocked",
        ActivityStatuses.Failed => "activity-node_failed",
        _ => string.Empty
    })} {(Node.Selected ? "activity-node_selected" : string.Empty)}";

    protected override void OnInitialized()
    {
        base.OnInitialized();

        // This must run before NodeState.Value is read, as NodeCss does. An ID missing from the
        // container yields an undefined activity rather than an exception.
        NodeState.Select(state => state.ActivitiesContainer.ById.TryGetValue(Node.ActivityId, out var activity) ? activity : ActivityState.CreateUndefined());
        
        List<ActivityPortModel> model = new();
        // Cast throws if any port is not an ActivityPortModel. The list is a one-time copy, so
        // ports added to the node later are not in it.
        model.AddRange(Node.Ports.Cast<ActivityPortModel>());
        NodePorts = model.AsReadOnly();
        
        Node.Changed += OnSelectionChanged;
    }

    /// <summary>
    /// InvokeAsync runs the re-render on the renderer's context, because Changed may be raised from
    /// outside it.
    /// </summary>
    private void OnSelectionChanged(Model model)
        => InvokeAsync(StateHasChanged);

    protected override async ValueTask DisposeAsyncCore(bool disposing)
    {
        if (disposing)
        {
            // Without this the node would keep a reference to the disposed component and keep
            // calling it.
            Node.Changed -= OnSelectionChanged;
        }
        
        await base.DisposeAsyncCore(disposing);
    }
}
