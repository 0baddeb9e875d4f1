/*
 * Keeps the Fluxor workflow store in step with links drawn or removed on the diagram. When a link
 * starts from an ActivityPortModel on an activity node, it dispatches AddLinkAction with the link
 * id, source activity, source port and the port's outcome string, with an empty Guid for the
 * target. When a link whose source port belongs to an activity node is removed, it dispatches
 * RemoveLinkAction with whether its target end was attached. Link and port ids are parsed as
 * GUIDs. Other links are ignored.
 */
using Blazor.Diagrams.Core;
using Blazor.Diagrams.Core.Anchors;
using Blazor.Diagrams.Core.Models;
using Blazor.Diagrams.Core.Models.Base;
using Fluxor;
using Master.Models.Workflows.Diagrams.Models;
using Master.Store.WorkflowCanvasUseCase;
using Master.Store.WorkflowCanvasUseCase.Models;
using EVVIVIO.Master.Workflows.Activities;
using EVVIVIO.Master.Workflows.Contracts.Models;

namespace Master.Models.Workflows.Diagrams.Behaviors;

public class LinksBehavior : Behavior
{
    private readonly IDispatcher _dispatcher;

    public LinksBehavior(Diagram diagram, IDispatcher dispatcher) : base(diagram)
    {
        _dispatcher = dispatcher;
        // Both handlers are removed again in Dispose.
        Diagram.Links.Added += Links_Added;
        Diagram.Links.Removed += Links_Removed;
    }

    private void Links_Added(BaseLinkModel newLink)
    {
        if (newLink is LinkModel linkModel && newLink.Source is SinglePortAnchor sourcePortAnchor)
        {
            if (sourcePortAnchor.Port is ActivityPortModel port && port.Parent is ActivityNodeModelBase activityNodeModel)
            {
                // Link and port ids must be GUID strings; Guid.Parse throws a FormatException for
                // any other id.
                _dispatcher.Dispatch(new WorkflowCanvasActions.AddLinkAction(new()
                {
                    Id = Guid.Parse(linkModel.Id),
                    SourceId = activityNodeModel.ActivityId,
                    SourcePortId = Guid.Parse(sourcePortAnchor.Port.Id),
                    SourcePort = port.Outcome.ToValidString(),

                    // null breaks app
                    TargetId = Guid.Empty,
                    TargetPortId = Guid.Empty,
                }));
            }
        }
    }

    private void Links_Removed(BaseLinkModel newLink)
    {
        if (newLink is LinkModel linkModel && newLink.Source is SinglePortAnchor sourcePortAnchor)
        {
            if (sourcePortAnchor.Port is PortModel portModel && portModel.Parent is ActivityNodeModelBase activityNodeModel)
            {
                // The flag is true when the target end is attached to a model and false for a link
                // left dangling.
                _dispatcher.Dispatch(new WorkflowCanvasActions.RemoveLinkAction(Guid.Parse(linkModel.Id), newLink.Target.Model is not null));
            }
        }
    }

    public override void Dispose()
    {
        Diagram.Links.Removed -= Links_Removed;
        Diagram.Links.Added -= Links_Added;
    }
}
