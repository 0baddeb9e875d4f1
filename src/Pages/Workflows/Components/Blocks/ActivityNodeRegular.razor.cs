/*
 * Renders a regular activity node: on initialization it looks up the node's display name in the
 * cached activity definitions and subscribes a Fluxor state selection that decides whether the
 * node's 'False' branch is visible. The selection reads the workflow sequence state, finds this
 * node's activity by Id, and inspects its parameters for a checkbox named AddFalseBranch.
 */
using Blazor.Diagrams.Core.Models;
using Blazor.Diagrams.Core.Models.Base;
using Blazor.Diagrams.Core.PathGenerators;
using Blazor.Diagrams.Core.Routers;
using Fluxor;
using Master.Extensions;
using Master.Models.Workflows.Diagrams.Models;
using Master.Store.ActivityDefinitionsUseCase;
using Master.Store.WorkflowCanvasUseCase;
using Master.Store.WorkflowCanvasUseCase.Models;
using Master.Store.WorkflowCanvasUseCase.Models.ParameterDefinitions;
using Master.HtmlHelpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using EVVIVIO.Master.Workflows.Services.Contracts;
using Microsoft.Extensions.Localization;
using EVVIVIO.Master.Workflows.Contracts.Models.Enums;
using static EVVIVIO.Master.Workflows.Contracts.Models.Parameters.SelectorData;
using EVVIVIO.Master.Workflows.Services;
using System.Diagnostics.CodeAnalysis;

namespace Master.Pages.Workflows.Components.Blocks;

public partial class ActivityNodeRegular : ActivityNodeBase
{
    [Inject]
    private ITagService TagService { get; set; } = null!;

    [CascadingParameter]
    public Dictionary<string, string> IconSourceMap { get; set; } = new Dictionary<string, string>();
    
    protected string? DefinedDisplayName { get; set; }
    
    /// <summary>
    /// Parameter to determine 'False' branch for its visibility 
    /// </summary>
    [Inject]
    protected IStateSelection<WorkflowSequenceState, bool> ControlParameterState { get; set; } = null!;
    
    [Inject]
    private IState<ActivityDefinitionsCacheState> ActivityDefinitionsCache { get; set; } = null!;
    
    [Inject]
    private IFileVersionProvider FileVersionProvider { get; set; } = null!;

    protected override void OnInitialized()
    {
        // Base initialization runs first so NodeState is available for the lookups below.
        base.OnInitialized();
        
        // A UniqueName absent from the cache leaves DefinedDisplayName null.
        if (ActivityDefinitionsCache.Value.AvailableActivitiesDefinitions.TryGetValue(this.NodeState.Value.UniqueName, out var activityDefinition))
        {
            DefinedDisplayName = activityDefinition.ActivityInterface.DisplayName;
        }
        
        // Yields false only when the activity exists and the first non-null parameter named
        // AddFalseBranch (case-insensitive) is a checkbox whose ParsedBool is false. A missing
        // activity, a missing parameter, or a parameter of another type all yield true, so the
        // branch stays visible by default.
        ControlParameterState.Select(state => !state.ActivitiesContainer.ById.TryGetValue(this.NodeState.Value.Id, out var activity) || activity?.ParameterIds.Select(pId => state.ParametersContainer.GetByKey(pId)).FirstOrDefault(c => c != null && string.Equals(c.Name, "AddFalseBranch", StringComparison.InvariantCultureIgnoreCase)) is not ActivityParameterState.Checkbox operationParameter || operationParameter.ParsedBool);
    }
}
