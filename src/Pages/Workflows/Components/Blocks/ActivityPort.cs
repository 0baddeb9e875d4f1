/*
 * Renders one empty div for a diagram port and tags it with a CSS class and data attributes for
 * its alignment, parent block type, direction and enabled state. The enabled flag comes from a
 * Fluxor state selection registered once at initialization, and FluxorComponent re-renders when
 * that selection changes.
 */
using Blazor.Diagrams.Core.Models;
using Blazor.Diagrams.Core.PathGenerators;
using Blazor.Diagrams.Core.Routers;
using Fluxor;
using Fluxor.Blazor.Web.Components;
using Master.Models.Workflows.Diagrams.Models;
using Master.Store.WorkflowCanvasUseCase;
using Master.Store.WorkflowCanvasUseCase.Models.ParameterDefinitions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using EVVIVIO.Master.Workflows.Contracts.Models.Enums;

namespace Master.Pages.Workflows.Components.Blocks;

public class ActivityPort : FluxorComponent
{
    [Inject] private IFileVersionProvider FileVersionProvider { get; set; } = null!;

    [Parameter] public PortCompositions BlockType { get; set; }

    [Parameter] public ActivityPortModel Port { get; set; } = null!;

    /// <summary>
    /// The port's Alignment enum name, lower-cased, becomes a modifier class suffix after the
    /// shared base class.
    /// </summary>
    private string CssClass => "activity-node__activity-port activity-node__activity-port_" + Port.Alignment.ToString().ToLower();

    [Inject] private IStateSelection<WorkflowSequenceState, bool> IsPortEnabled { get; set; } = null!;
    /// <summary>
    /// The selector looks this id up in the parameter container; if nothing matches, the port
    /// counts as enabled.
    /// </summary>
    [Parameter] public Guid TrackedParameterId { get; set; } = Guid.Empty;
    protected override void OnInitialized()
    {
        base.OnInitialized();
        // Only a checkbox parameter can disable the port, through its ParsedBool; a missing or
        // non-checkbox parameter leaves it enabled.
        IsPortEnabled.Select((WorkflowSequenceState state) =>
        {
            var exists = state.ParametersContainer.ById.TryGetValue(TrackedParameterId, out var parameterState);

            if (!exists)
            {
                return true;
            }

            if (parameterState is not ActivityParameterState.Checkbox controlP)
            {
                return true;
            }

            return controlP.ParsedBool;
        });
    }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // The sequence numbers are fixed literals so that Blazor's diffing can match attributes
        // between renders.
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", CssClass);
        __builder.AddAttribute(2, "data-parent-activity-type", BlockType.ToString().ToLower());
        __builder.AddAttribute(3, "data-is-inbound", Port.IsInbound.ToString().ToLower());
        // The bool is lower-cased because bool.ToString gives "True" or "False".
        __builder.AddAttribute(4, "data-is-enabled", IsPortEnabled.Value.ToString().ToLower());
        __builder.CloseElement();
    }
}
