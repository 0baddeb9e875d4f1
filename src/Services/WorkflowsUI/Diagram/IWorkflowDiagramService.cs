/*
 * Declares the members a workflow canvas uses to mirror store states into a Blazor.Diagrams
 * diagram. The states it handles are sequences, activities, links and ports. It also declares
 * lookups that fill dropdowns, plus zoom and navigation. InitializeDiagramFromState builds a
 * diagram from a whole sequence state, while the other members take one node or link state at a
 * time.
 */
using Blazor.Diagrams;
using Blazor.Diagrams.Core.Models;
using Master.Models.Workflows.Diagrams.Models;
using Master.Services.WorkflowsUI.Dropdowns;
using Master.Store.WorkflowCanvasUseCase;
using Master.Store.WorkflowCanvasUseCase.Models;
using EVVIVIO.Master.Workflows.Contracts.Models;

namespace Master.Services.WorkflowsUI.Diagram;

/// <summary>
/// Keeps the drawn diagram in step with the workflow store.
/// </summary>
public interface IWorkflowDiagramService
{
    BlazorDiagram Diagram { get; }

    BlazorDiagram InitializeDiagramFromState(WorkflowSequenceState sequenceState);

    ActivityNodeModelBase AddNewNodeToDiagram(ActivityState nodeState);

    void UpdateNode(ActivityState nodeState);

    void UpdateNodePosition(ActivityState nodeState);

    void RemoveNodeFromDiagram(ActivityState nodeState);

    LinkModel AddNewLinkToDiagram(LinkState actionLinkState);

    /// <summary>
    /// This overload also receives the states of the two ports the link joins, as well as the link
    /// state.
    /// </summary>
    LinkModel AddNewLinkToDiagram(LinkState actionLinkState, ActivityPortState sourcePortState, ActivityPortState targetPortState);

    void RemoveLinkFromDiagram(LinkState actionLinkState);

    List<DropdownEntry.GuidTitle> GetSpecifiedBlockTypePairs(string uniqueName);

    /// <summary>
    /// Takes the start activity, a source name and the activity definitions keyed by name, and
    /// returns qualified result entries for a dropdown.
    /// </summary>
    List<DropdownEntry.GuidQualifiedTitle> GetActivityResultsPairs(Guid startActivityId, string sourceName,
        Dictionary<string, ActivityDefinition> activitiyDefinitions);

    void SetZoom(double newZoom);

    void GoToStart();
}
