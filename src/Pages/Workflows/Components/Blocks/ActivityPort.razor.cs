/*
 * Renders one port of an activity block, with a CSS class built from the port's alignment. On
 * initialization it subscribes a state selection that marks the port enabled or disabled from a
 * single checkbox parameter identified by TrackedParameterId.
 */
using Fluxor;
using Fluxor.Blazor.Web.Components;
using Master.Models.Workflows.Diagrams.Models;
using Master.Store.WorkflowCanvasUseCase;
using Master.Store.WorkflowCanvasUseCase.Models.ParameterDefinitions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using EVVIVIO.Master.Workflows.Contracts.Models.Enums;

namespace Master.Pages.Workflows.Components.Blocks;

public partial class ActivityPort : FluxorComponent
{
    [Parameter]
    public PortCompositions BlockType { get; set; }
    
    [Parameter]
    public ActivityPortModel Port { get; set; } = null!;
    
    /// <summary>
    /// Parameter to determine 'False' branch for its visibility, default is Guid.Empty to keep false branch visible.
    /// </summary>
    [Parameter]
    public Guid TrackedParameterId { get; set; } = Guid.Empty;
    
    [Inject]
    private IStateSelection<WorkflowSequenceState, bool> IsPortEnabled { get; set; } = null!;
    
    [Inject]
    private IFileVersionProvider FileVersionProvider { get; set; } = null!;

    /// <summary>
    /// For example, an alignment named Bottom yields the modifier class
    /// activity-node__activity-port_bottom.
    /// </summary>
    private string CssClass => $"activity-node__activity-port activity-node__activity-port_{Port.Alignment.ToString().ToLower()}";

    protected override void OnInitialized()
    {
        base.OnInitialized();

        // False only when the tracked id maps to a checkbox whose ParsedBool is false. An unknown
        // id, such as the default Guid.Empty, or a non-checkbox parameter keeps the port enabled.
        IsPortEnabled.Select(state => !state.ParametersContainer.ById.TryGetValue(this.TrackedParameterId, out var operationParameter) || operationParameter is not ActivityParameterState.Checkbox checkbox || checkbox.ParsedBool);
    }
}
