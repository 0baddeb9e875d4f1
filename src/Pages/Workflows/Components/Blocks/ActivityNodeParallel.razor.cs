/*
 * Adds a parallel task to a parallel activity node. It looks up the RunWorkActivity definition in
 * the cached definitions and creates an activity state from it with IsHidden set. It then
 * dispatches that activity to the canvas, followed by a ChildTask parameter on this node that
 * holds the new activity's ID and name. If the definition is absent or null, the click does
 * nothing.
 */
#region usings

using Blazor.Diagrams.Components.Renderers;
using Fluxor;
using Master.HtmlHelpers;
using Master.Store.ActivityDefinitionsUseCase;
using Master.Store.WorkflowCanvasUseCase;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using System.Collections.Generic;
using Master.Services.WorkflowsUI.Diagram;
using Master.Store.WorkflowCanvasUseCase.Models;
using Master.Store.WorkflowCanvasUseCase.Models.ParameterDefinitions;
using EVVIVIO.Master.Workflows.Contracts.Models;
using EVVIVIO.Master.Workflows.Contracts.Models.Enums;

#endregion

namespace Master.Pages.Workflows.Components.Blocks;

public partial class ActivityNodeParallel : ActivityNodeBase
{
    [Inject]
    private IState<ActivityDefinitionsCacheState> ActivityDefinitionsCache { get; set; } = null!;

    [Inject]
    private IDispatcher Dispatcher { get; set; } = null!;

    [Inject]
    private IWorkflowDiagramService WorkflowDiagramService { get; set; } = null!;
    
    [Inject]
    private IFileVersionProvider FileVersionProvider { get; set; } = null!;
       
    /// <summary>
    /// If no ancestor cascades a value, the empty dictionary stays in place.
    /// </summary>
    [CascadingParameter]
    public Dictionary<string, string> IconSourceMap { get; set; } = new();
    
    private void OnAddNewParallelTaskClicked()
    {
        if (ActivityDefinitionsCache.Value.AvailableActivitiesDefinitions.TryGetValue("EVVIVIO.Master.Workflows.Activities.RunWorkActivity", out var runWorkActivityDefinition) && runWorkActivityDefinition is not null)
        {
            var result = ActivityState.CreateFromDefinition(runWorkActivityDefinition);
            // The nested with-expressions copy the state and change only IsHidden, so every other
            // value from the definition is kept.
            result = result with { Activity = result.Activity with { IsHidden = true } };
            // The activity is dispatched before the parameter that points to it, so the referenced
            // ID already exists in the store.
            Dispatcher.Dispatch(new WorkflowCanvasActions.AddActivityFromDefinitionAction(result));

            var parameterModel = new ActivityParameterState.ChildTaskInfo(new ParameterDisplayMetadata(typeof(ActivityParameterState.ChildTaskInfo), "ChildTask"))
            {
                Value = result.Activity.Id.ToString(),
                DisplayValue = result.Activity.Name
            };

            // NodeState.Value.Id is this node's own activity, so the child task is attached to the
            // parallel node and not to the new activity.
            Dispatcher.Dispatch(new WorkflowCanvasActions.AddParameterAction(NodeState.Value.Id, parameterModel));
        }
    }
}
