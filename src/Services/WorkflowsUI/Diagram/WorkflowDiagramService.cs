/*
 * Builds a Blazor.Diagrams canvas from a Fluxor workflow sequence state, keeps it in step with
 * later store changes, and turns user edits on the canvas back into dispatched actions.
 * InitializeDiagramFromState replaces the whole Diagram from a snapshot: one node per visible
 * activity, its ports, then links wired by port id, and finally the custom behaviors. The Add,
 * Update and Remove methods apply single changes to the current Diagram. Node moves and link
 * endpoint changes reach private handlers that dispatch position and link actions. Query methods
 * join diagram nodes with store state, including a backward breadth-first walk that collects
 * upstream activity results.
 */
using Blazor.Diagrams;
using Blazor.Diagrams.Core;
using Blazor.Diagrams.Core.Anchors;
using Blazor.Diagrams.Core.Geometry;
using Blazor.Diagrams.Core.Models;
using Blazor.Diagrams.Core.Models.Base;
using Blazor.Diagrams.Core.PathGenerators;
using Blazor.Diagrams.Core.Routers;
using Fluxor;
using Master.Models.Workflows.Diagrams;
using Master.Models.Workflows.Diagrams.Behaviors;
using Master.Models.Workflows.Diagrams.Models;
using Master.Pages.Workflows.Components.Blocks;
using static Master.Services.WorkflowsUI.Dropdowns.DropdownEntry;
using Master.Store.WorkflowCanvasUseCase;
using Master.Store.WorkflowCanvasUseCase.Models;
using static Master.Store.WorkflowCanvasUseCase.WorkflowCanvasActions;
using Microsoft.Extensions.Logging;
using EVVIVIO.Master.Workflows.Activities;
using EVVIVIO.Master.Workflows.Contracts.Models;

namespace Master.Services.WorkflowsUI.Diagram;

public sealed class WorkflowDiagramService : IWorkflowDiagramService, IDisposable
{
    /// <summary>
    /// SVG path data for the arrow at a link's target end; every LinkMarker this class creates
    /// pairs it with the width below.
    /// </summary>
    private const string TARGET_LINK_MARKER =
        "M 0 -8 L 6 0 L 0 8 L 0 4 L 3 0 L 0 -4 L 0 -8";

    private const double TARGET_LINK_MARKER_WIDTH = 6;

    private readonly IDispatcher _dispatcher;
    private readonly IState<WorkflowSequenceState> _sequenceState;
    private readonly ILogger<WorkflowDiagramService> _logger;

    /// <summary>
    /// Reassigned by InitializeDiagramFromState, so a caller that kept the earlier instance still
    /// holds that one, not the rebuilt diagram.
    /// </summary>
    public BlazorDiagram Diagram { get; private set; } = new();

    public WorkflowDiagramService(
        IDispatcher dispatcher,
        IState<WorkflowSequenceState> sequenceState,
        ILogger<WorkflowDiagramService> logger)
    {
        _dispatcher = dispatcher;
        _sequenceState = sequenceState;
        _logger = logger;
    }

    /// <summary>
    /// Detaches the handlers only from the nodes and links the current Diagram holds at the time of
    /// the call.
    /// </summary>
    public void Dispose()
    {
        foreach (var node in Diagram.Nodes)
            node.Moved -= MovableModel_OnMoved;

        foreach (var link in Diagram.Links)
        {
            link.SourceChanged -= LinkModel_SourceChanged;
            link.TargetChanged -= LinkModel_TargetChanged;
        }
    }

    public BlazorDiagram InitializeDiagramFromState(WorkflowSequenceState sequenceState)
    {
        // A fresh diagram on every call, so no nodes, links or behaviors carry over from the
        // previous one.
        Diagram = new BlazorDiagram();

        // Maps each node model type to the Razor component that renders it.
        Diagram.RegisterComponent<RegularActivityNodeModel, ActivityNodeRegular>();
        Diagram.RegisterComponent<ConditionalActivityNodeModel, ActivityNodeConditional>();
        Diagram.RegisterComponent<StartActivityNodeModel, ActivityNodeStart>();
        Diagram.RegisterComponent<ParallelActivityNodeModel, ActivityNodeParallel>();

        Diagram.Options.Zoom.ScaleFactor = 2;

        // Ports are indexed by their state id so the link loop, which runs after every node
        // exists, can find both ends; a link naming a port that was never added here, such as one
        // on a hidden activity, throws KeyNotFoundException at the lookup.
        var portModelByPortId = new Dictionary<Guid, ActivityPortModel>();

        foreach (var (_, activityState) in sequenceState.ActivitiesContainer.ById)
        {
            // Hidden activities get no node, and their ports are not registered in the lookup.
            if (activityState.IsHidden)
                continue;

            var nodeModel = CreateNodeBase(activityState.UniqueName, activityState.Id);

            foreach (var portId in activityState.PortIds)
            {
                var portState = sequenceState.PortsContainer.GetByKey(portId);
                if (portState is null) continue;

                var portModel = new ActivityPortModel(
                    portId.ToString(),
                    nodeModel,
                    _sequenceState,
                    portState.Alignment);

                // Add throws ArgumentException if the same port id is listed under two activities.
                portModelByPortId.Add(portId, portModel);
                nodeModel.AddPort(portModel);
            }

            nodeModel.Moved += MovableModel_OnMoved;
            nodeModel.Position = new Point(activityState.Position.CoordinateX, activityState.Position.CoordinateY);

            // CreateNodeBase returns only these four types, so each built node reaches one of the
            // cases and is added.
            switch (nodeModel)
            {
                case StartActivityNodeModel start:
                    Diagram.Nodes.Add(start);
                    break;
                case ConditionalActivityNodeModel conditional:
                    Diagram.Nodes.Add(conditional);
                    break;
                case ParallelActivityNodeModel parallel:
                    Diagram.Nodes.Add(parallel);
                    break;
                case RegularActivityNodeModel regular:
                    Diagram.Nodes.Add(regular);
                    break;
            }
        }

        // Runs after every node is in place so both endpoint port models already exist.
        foreach (var linkState in sequenceState.LinksContainer.ById.Values)
        {
            var linkModel = new LinkModel(
                linkState.Id.ToString(),
                portModelByPortId[linkState.SourcePortId],
                portModelByPortId[linkState.TargetPortId]);

            linkModel.SourceChanged += LinkModel_SourceChanged;
            linkModel.TargetChanged += LinkModel_TargetChanged;

            // Path generator, router and marker are set on the model returned by Add.
            var createdLink = Diagram.Links.Add(linkModel);
            createdLink.PathGenerator = new StraightPathGenerator();
            createdLink.Router = new OrthogonalRouter();
            createdLink.TargetMarker = new LinkMarker(TARGET_LINK_MARKER, TARGET_LINK_MARKER_WIDTH);
        }

        Diagram.RegisterBehavior(new ShowModalBehavior(Diagram, _dispatcher, _sequenceState));
        Diagram.RegisterBehavior(new NodesBehavior(Diagram, _dispatcher, _sequenceState));
        Diagram.RegisterBehavior(new LinksBehavior(Diagram, _dispatcher));

        // The library zoom behavior is named in full to tell it apart from the ZoomBehavior
        // registered below; it is removed and NewZoomBehavior takes its place.
        Diagram.UnregisterBehavior<Blazor.Diagrams.Core.Behaviors.ZoomBehavior>();
        Diagram.RegisterBehavior(new NewZoomBehavior(Diagram));
        Diagram.RegisterBehavior(new ZoomBehavior(Diagram, _dispatcher));

        Diagram.RegisterBehavior(new CustomKeyboardShortcutsBehavior(Diagram, _dispatcher, _sequenceState, _logger));

        return Diagram;
    }

    /// <summary>
    /// Builds one node for an activity added after initialization, reading ports from the live
    /// store state; unlike the initial load it does not check IsHidden and keeps no port lookup,
    /// because the link overloads search Diagram.Nodes instead.
    /// </summary>
    public ActivityNodeModelBase AddNewNodeToDiagram(ActivityState nodeState)
    {
        var nodeModel = CreateNodeBase(nodeState.UniqueName, nodeState.Id);

        foreach (var portId in nodeState.PortIds)
        {
            var portState = _sequenceState.Value.PortsContainer.GetByKey(portId);
            if (portState is null)
                continue;

            var portModel = new ActivityPortModel(
                portState.Id.ToString(),
                nodeModel,
                _sequenceState,
                portState.Alignment);

            nodeModel.AddPort(portModel);
        }

        nodeModel.Position = new Point(nodeState.Position.CoordinateX, nodeState.Position.CoordinateY);
        nodeModel.Moved += MovableModel_OnMoved;

        switch (nodeModel)
        {
            case ConditionalActivityNodeModel modelConditional:
                Diagram.Nodes.Add(modelConditional);
                break;
            case StartActivityNodeModel modelStart:
                Diagram.Nodes.Add(modelStart);
                break;
            case ParallelActivityNodeModel modelParallel:
                Diagram.Nodes.Add(modelParallel);
                break;
            case RegularActivityNodeModel modelRegular:
                Diagram.Nodes.Add(modelRegular);
                break;
        }

        return nodeModel;
    }

    /// <summary>
    /// Only re-renders the node; nothing happens when no node belongs to the activity.
    /// </summary>
    public void UpdateNode(ActivityState nodeState)
    {
        var node = FindNode(nodeState);
        if (node is null)
            return;

        node.Refresh();
    }

    public void UpdateNodePosition(ActivityState nodeState)
    {
        var node = FindNode(nodeState);
        if (node is null)
            return;

        node.SetPosition(nodeState.Position.CoordinateX, nodeState.Position.CoordinateY);
    }

    /// <summary>
    /// Nothing happens when no node belongs to the activity.
    /// </summary>
    public void RemoveNodeFromDiagram(ActivityState nodeState)
    {
        var node = FindNode(nodeState);
        if (node is null)
            return;

        Diagram.Nodes.Remove(node);
    }

    /// <summary>
    /// Expects a link already in the Diagram under this id: First throws InvalidOperationException
    /// when none matches, so the ArgumentException only covers a match that is not a LinkModel.
    /// </summary>
    public LinkModel AddNewLinkToDiagram(LinkState actionLinkState)
    {
        var link = Diagram.Links.First(x => x.Id == actionLinkState.Id.ToString());
        if (link is not LinkModel model)
            throw new ArgumentException("Provided link could not be found", nameof(actionLinkState));

        // Removing a handler that is not attached is a no-op, so detaching first lets this run any
        // number of times and still leave each handler attached once.
        model.SourceChanged -= LinkModel_SourceChanged;
        model.TargetChanged -= LinkModel_TargetChanged;
        model.SourceChanged += LinkModel_SourceChanged;
        model.TargetChanged += LinkModel_TargetChanged;
        model.PathGenerator = new StraightPathGenerator();
        model.Router = new OrthogonalRouter();
        model.TargetMarker = new LinkMarker(TARGET_LINK_MARKER, TARGET_LINK_MARKER_WIDTH);

        return model;
    }

    /// <summary>
    /// Ports are matched by string id across all nodes; First throws InvalidOperationException if
    /// either port is absent.
    /// </summary>
    public LinkModel AddNewLinkToDiagram(
        LinkState actionLinkState,
        ActivityPortState sourcePortState,
        ActivityPortState targetPortState)
    {
        var sourcePort = Diagram.Nodes
            .SelectMany(p => p.Ports)
            .First(p => p.Id == sourcePortState.Id.ToString());

        var targetPort = Diagram.Nodes
            .SelectMany(p => p.Ports)
            .First(p => p.Id == targetPortState.Id.ToString());

        var link = new LinkModel(
            actionLinkState.Id.ToString(),
            sourcePort,
            targetPort);

        link.SourceChanged += LinkModel_SourceChanged;
        link.TargetChanged += LinkModel_TargetChanged;

        var createdLink = Diagram.Links.Add(link);
        createdLink.PathGenerator = new StraightPathGenerator();
        createdLink.Router = new OrthogonalRouter();
        createdLink.TargetMarker = new LinkMarker(TARGET_LINK_MARKER, TARGET_LINK_MARKER_WIDTH);

        // The link was just added under this id, so the lookup succeeds; the overload then
        // detaches and re-subscribes SourceChanged/TargetChanged and re-assigns the generator,
        // router and marker, leaving each handler attached once to this link.
        var linkModel = AddNewLinkToDiagram(actionLinkState);
        linkModel.Refresh();

        return linkModel;
    }

    public void RemoveLinkFromDiagram(LinkState actionLinkState)
    {
        // First throws InvalidOperationException when no link has this id.
        var link = Diagram.Links.First(x => x.Id == actionLinkState.Id.ToString());
        Diagram.Links.Remove(link);
    }

    /// <summary>
    /// Lists id and name for every node whose activity is still in the store, never the start
    /// activity; a null or empty uniqueName matches all types. Cast throws if a node is not an
    /// ActivityNodeModelBase.
    /// </summary>
    public List<GuidTitle> GetSpecifiedBlockTypePairs(string uniqueName)
    {
        var pairs = Diagram.Nodes
            .Cast<ActivityNodeModelBase>()
            .Select(nodeModel => new
            {
                nodeModel,
                activityState = _sequenceState.Value.ActivitiesContainer.GetByKey(nodeModel.ActivityId)
            })
            .Where(a => a.activityState != null
                        && a.activityState.UniqueName != typeof(StartActivity).FullName
                        && (string.IsNullOrEmpty(uniqueName) || a.activityState.UniqueName == uniqueName))
            .Select(a => new GuidTitle(a.nodeModel.ActivityId, a.activityState!.Name));

        return pairs.ToList();
    }

    /// <summary>
    /// Collects the results of every activity upstream of startActivityId, not the start itself, as
    /// one row per result id. An empty definitions map keeps every row; otherwise a row stays if
    /// its activity's definition declares a result of that name or the activity is a
    /// RunWorkActivity, and the indexer throws KeyNotFoundException for a UniqueName missing from
    /// the map. An unknown start id returns an empty list.
    /// </summary>
    public List<GuidQualifiedTitle> GetActivityResultsPairs(
        Guid startActivityId,
        string sourceName,
        Dictionary<string, ActivityDefinition> activitiyDefinitions)
    {
        var nodeModels = Diagram.Nodes.Cast<ActivityNodeModelBase>().ToList();
        var startNode = nodeModels.FirstOrDefault(a => a.ActivityId == startActivityId);
        if (startNode is null)
            return [];

        // The identity selector yields the ActivityState of each upstream activity.
        var backwards = BackwardBfs(
            startNode,
            activity => activity);

        var results = backwards
            .SelectMany(a => a.ResultIds, (aState, rId) =>
            {
                // A result id absent from the store becomes a default ActivityResultState, so the
                // row survives until the filter below.
                if (_sequenceState.Value.ResultContainer.ById.TryGetValue(rId, out var result) && result is not null)
                {
                    return new { aState, result };
                }
                return new { aState, result = new ActivityResultState() };
            })
            .Where(x => activitiyDefinitions.Count == 0
                        || activitiyDefinitions[x.aState.UniqueName].ActivityInterface.Results
                            .Any(r => r.Name == x.result.Name)
                        || activitiyDefinitions[x.aState.UniqueName].UniqueName == typeof(RunWorkActivity).FullName)
            .ToList();

        // Distinct removes repeats according to the equality GuidQualifiedTitle defines.
        var pairs = results.Select(x => new GuidQualifiedTitle(
                x.aState.Id,
                new FullyQualifiedActivityResult(
                    x.aState.Name,
                    x.result.Name,
                    sourceName)))
            .Distinct()
            .ToList();

        return pairs;
    }

    public void SetZoom(double newZoom)
    {
        Diagram.SetZoom(newZoom);
    }

    /// <summary>
    /// Pans back to the origin without changing the zoom.
    /// </summary>
    public void GoToStart()
    {
        Diagram.SetPan(Point.Zero.X, Point.Zero.Y);
    }

    /// <summary>
    /// Walks links backwards from the start node's inbound ports to the nodes owning each link's
    /// source port, nearest first. Example: with A linked into B and B into the start, the result
    /// is [B, A]. The start is marked visited up front, so a cycle that leads back to it never adds
    /// it.
    /// </summary>
    private List<TResult> BackwardBfs<TResult>(
        ActivityNodeModelBase start,
        Func<ActivityState, TResult> selector)
    {
        var result = new List<TResult>();
        var portsQueue = new Queue<ActivityPortModel>();
        var visitedIds = new HashSet<Guid> { start.ActivityId };

        AddInboundPortsToQueue(start, portsQueue);

        while (portsQueue.Count > 0)
        {
            var port = portsQueue.Dequeue();

            foreach (var linkModel in port.Links)
            {
                if (linkModel.Source.Model is not ActivityPortModel sourcePort)
                    continue;

                if (sourcePort.Parent is not ActivityNodeModelBase node)
                    continue;

                // HashSet.Add returns false for an activity already seen, which stops cycles and
                // repeats.
                if (!visitedIds.Add(node.ActivityId))
                    continue;

                var activityState = _sequenceState.Value.ActivitiesContainer.GetByKey(node.ActivityId);
                // A node without store state stays marked visited but its inbound ports are not
                // queued, so activities reachable only through it are not collected.
                if (activityState is null)
                    continue;

                result.Add(selector(activityState));
                AddInboundPortsToQueue(node, portsQueue);
            }
        }

        return result;
    }

    /// <summary>
    /// Queues only inbound ActivityPortModel ports and returns how many it queued.
    /// </summary>
    private static int AddInboundPortsToQueue(ActivityNodeModelBase node, Queue<ActivityPortModel> ports)
    {
        var modelLinksCount = 0;

        foreach (PortModel portModel in node.Ports)
        {
            if (portModel is not ActivityPortModel port || !port.IsInbound)
                continue;

            ports.Enqueue(port);
            modelLinksCount++;
        }

        return modelLinksCount;
    }

    /// <summary>
    /// Sends the node's new canvas position to the store under its activity id.
    /// </summary>
    private void MovableModel_OnMoved(MovableModel model)
    {
        if (model is not ActivityNodeModelBase node)
            return;

        _dispatcher.Dispatch(new UpdateActivityPositionAction(
            node.ActivityId,
            new BlockPosition(node.Position.X, node.Position.Y)));
    }

    /// <summary>
    /// Dispatches only when the new target is a single-port anchor on an activity port of an
    /// activity node and both ids parse as Guids; any other target returns without dispatching. The
    /// link target update is sent first, then the link is added to the target activity.
    /// </summary>
    private void LinkModel_TargetChanged(
        BaseLinkModel arg,
        Anchor anchor1,
        Anchor anchor2)
    {
        if (arg is not LinkModel link)
            return;

        if (arg.Target is not SinglePortAnchor { Port: ActivityPortModel port })
            return;

        if (port.Parent is not ActivityNodeModelBase node)
            return;

        if (!Guid.TryParse(link.Id, out var linkGuid))
            return;

        if (!Guid.TryParse(port.Id, out var portGuid))
            return;

        _dispatcher.Dispatch(new UpdateLinkTargetAction(
            linkGuid,
            node.ActivityId,
            portGuid,
            port.Outcome.ToValidString()));

        _dispatcher.Dispatch(new AddActivityLinkAction(node.ActivityId, linkGuid));
    }

    /// <summary>
    /// Same checks as the target handler except the ids go through Guid.Parse, which throws
    /// FormatException on a non-Guid id instead of returning.
    /// </summary>
    private void LinkModel_SourceChanged(
        BaseLinkModel baseLink,
        Anchor anchor1,
        Anchor anchor2)
    {
        if (baseLink is not LinkModel link)
            return;

        if (baseLink.Source is not SinglePortAnchor { Port: ActivityPortModel port })
            return;

        if (port.Parent is not ActivityNodeModelBase node)
            return;

        _dispatcher.Dispatch(new UpdateLinkSourceAction(
            Guid.Parse(link.Id),
            node.ActivityId,
            Guid.Parse(port.Id),
            port.Outcome.ToValidString()));
    }

    /// <summary>
    /// Chooses the node type by comparing uniqueName with full type names; any other name gives a
    /// regular node, e.g. ConditionActivity's full name gives ConditionalActivityNodeModel. The
    /// node id is a fresh Guid each call, separate from the activity id, which is why lookups go by
    /// ActivityId.
    /// </summary>
    private static ActivityNodeModelBase CreateNodeBase(string uniqueName, Guid id)
    {
        return uniqueName switch
        {
            var name when name == typeof(StartActivity).FullName =>
                new StartActivityNodeModel(Guid.NewGuid().ToString(), id),

            var name when name == typeof(ConditionActivity).FullName =>
                new ConditionalActivityNodeModel(Guid.NewGuid().ToString(), id),

            var name when name == typeof(ParallelExecutionActivity).FullName =>
                new ParallelActivityNodeModel(Guid.NewGuid().ToString(), id),

            _ =>
                new RegularActivityNodeModel(Guid.NewGuid().ToString(), id)
        };
    }

    /// <summary>
    /// Linear scan returning the first node whose ActivityId matches, or null when none does.
    /// </summary>
    private ActivityNodeModelBase? FindNode(ActivityState activity)
    {
        foreach (var node in Diagram.Nodes)
        {
            if (node is ActivityNodeModelBase nodeModel && nodeModel.ActivityId == activity.Id)
                return nodeModel;
        }

        return null;
    }
}
