/*
 * Base canvas component for a workflow node that joins a diagram node model to its activity in the
 * Fluxor store. On init it narrows the sequence state to the activity with Node.ActivityId and
 * takes a read-only snapshot of the node's ports. Derived components render with NodeCss and
 * NodePorts. Diagram change events re-render the component until disposal unhooks them.
 */
using Fluxor;
using Fluxor.Blazor.Web.Components;
using Master.Models.Workflows.Diagrams.Models;
using Master.Store.WorkflowCanvasUseCase;
using Master.Store.WorkflowCanvasUseCase.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EVVIVIO.Master.Workflows.Contracts.Models;
using EVVIVIO.Master.Workflows.Contracts.Models.Enums;
using Blazor.Diagrams.Core.Models.Base;
using Master.Shared;

namespace Master.Pages.Workflows.Components.Blocks
{
    public class ActivityNodeBase : FluxorComponent
    {
        [Parameter, EditorRequired]
        public ActivityNodeModelBase Node { get; set; } = default!;

        [Inject]
        protected IState<WorkflowSequenceState> SequenceState { get; set; } = default!;

        [Inject]
        protected IStateSelection<WorkflowSequenceState, ActivityState> NodeState { get; set; } = default!;

        [Inject]
        protected IStringLocalizer<SharedResource> Localizer { get; set; } = default!;

        
        protected IReadOnlyList<ActivityPortModel> NodePorts { get; set; } = default!;
        
        /// <summary>
        /// Example: a Conditional block with status Failed, selected, yields "activity-node group-x
        /// activity-node--conditional activity-node_failed activity-node_selected", where x is
        /// UiGroup's text in lower case; a status outside the four cases leaves an empty slot, so
        /// the result can hold doubled spaces.
        /// </summary>
        protected string NodeCss
        {
            get
            {
                var groupCss = NodeState.Value.UiGroup.ToString().ToLower();
                
                var blockTypeCss = NodeState.Value.BlockType == PortCompositions.Conditional 
                    ? " activity-node--conditional" 
                    : "";

                var executionCss = NodeState.Value.ExecutionStatus switch
                {
                    ActivityStatuses.InProgress => "activity-node_in_progress",
                    ActivityStatuses.Succeeded => "activity-node_succeed",
                    ActivityStatuses.Blocked => "activity-node_blocked",
                    ActivityStatuses.Failed => "activity-node_failed",
                    _ => string.Empty
                };

                return $"activity-node group-{groupCss}{blockTypeCss} {executionCss} {(Node.Selected ? "activity-node_selected" : string.Empty)}";
            }
        }

        protected override void OnInitialized()
        {                       
            base.OnInitialized();

            // The selection is set here, before the first render reads NodeState.Value; an id
            // missing from ById yields ActivityState.CreateUndefined() rather than a failed
            // lookup.
            NodeState.Select(
                selector: state => state.ActivitiesContainer.ById
                    .TryGetValue(Node.ActivityId, out var activityState)
                        ? activityState
                        : ActivityState.CreateUndefined());

            // Ports are copied once, so ports added to the node later do not appear; Cast throws
            // if any port is not an ActivityPortModel.
            var ports = new List<ActivityPortModel>();
            ports.AddRange(Node.Ports.Cast<ActivityPortModel>());
            NodePorts = ports.AsReadOnly();

            // Selection changes are raised by the diagram model rather than the store, so they are
            // forwarded here. The handler must be removed in Dispose.
            Node.Changed += OnSelectionChanged;
        }

        private void OnSelectionChanged(Model model)
        {
            // The event may arrive outside the renderer's context, so the re-render is routed
            // through InvokeAsync and the returned task is discarded.
            _ = InvokeAsync(StateHasChanged);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Without this, the diagram model would keep a reference to the disposed component
                // and keep invoking its handler.
                Node.Changed -= OnSelectionChanged;
            }
            base.Dispose(disposing);
        }
    }
}
