/*
 * Fluxor feature state for the workflow canvas: status flags plus one EntityContainer per kind of
 * entity, keyed by Guid except ActivityLinksContainer, whose key pairs an activity id with a link
 * id. Every container starts as a new empty instance, so reducers can look up, add and remove
 * without null checks.
 */
using Master.Store.Models;
using Master.Store.WorkflowCanvasUseCase.Models;
using Master.Store.WorkflowCanvasUseCase.Models.ParameterDefinitions;
using EVVIVIO.Master.Workflows.Contracts.Models;
using Fluxor;

namespace Master.Store.WorkflowCanvasUseCase;

[FeatureState]
public record WorkflowSequenceState
{
    public bool IsLoading { get; set; }

    public bool IsCriticalErrorOccured { get; set; }
    
    public bool HasChanges { get; set; }

    public WorkflowStatuses WorkflowStatus { get; set; }

    public EntityContainer<Guid, LinkState> LinksContainer { get; set; } = new ();

    public EntityContainer<Guid, ActivityParameterState> ParametersContainer { get; set; } = new ();

    public EntityContainer<Guid, ActivityState> ActivitiesContainer { get; set; } = new ();

    public EntityContainer<ActivityLinkStateKey, ActivityLinkState> ActivityLinksContainer { get; set; } = new ();

    public EntityContainer<Guid, ActivityPortState> PortsContainer { get; set; } = new ();

    public EntityContainer<Guid, ActivityResultState> ResultContainer { get; set; } = new ();
}
