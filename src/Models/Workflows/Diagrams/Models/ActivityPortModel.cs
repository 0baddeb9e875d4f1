/*
 * A diagram port whose direction and outcome are read from the workflow store by its GUID id, and
 * which decides whether a link may join it to another port. CanAttachTo takes the base check, then
 * lets a target that already has links accept another only when it is an inbound port of a
 * MergeGateway or SyncGateway. It then turns away this port once it has two or more links and
 * requires the target to be an inbound ActivityPortModel of the opposite direction. The gateway
 * test looks up the parent activity's unique name in the state.
 */
using Blazor.Diagrams.Core.Geometry;
using Blazor.Diagrams.Core.Models;
using Blazor.Diagrams.Core.Models.Base;
using Fluxor;
using Master.Store.WorkflowCanvasUseCase;
using EVVIVIO.Master.Workflows.Activities.Gateways;
using EVVIVIO.Master.Workflows.Contracts.Models;

namespace Master.Models.Workflows.Diagrams.Models;

public class ActivityPortModel : PortModel
{
    private readonly IState<WorkflowSequenceState> _state;
    private readonly Guid _id;

    public ActivityPortModel(string id, NodeModel parent, IState<WorkflowSequenceState> state, PortAlignment alignment = PortAlignment.Bottom, Point? position = null, Size? size = null)
     : base(id, parent, alignment, position, size)
    {
        _id = Guid.Parse(id);
        _state = state;
    }

    /// <summary>
    /// Reads the store on every access; a port with no stored state counts as outbound.
    /// </summary>
    public bool IsInbound => _state.Value.PortsContainer.ById.TryGetValue(_id, out var portState)
        ? portState.IsInbound
        : false;

    /// <summary>
    /// Falls back to Never when the port has no stored state.
    /// </summary>
    public PortOutcomes Outcome => _state.Value.PortsContainer.ById.TryGetValue(_id, out var portState)
        ? portState.Outcome
        : PortOutcomes.Never;

    public override bool CanAttachTo(ILinkable other)
    {
        var baseResult = base.CanAttachTo(other);

        if (!baseResult)
        {
            return false;
        }

        // An already linked target accepts another link only on a merge or sync gateway's inbound
        // port, so ordinary inputs keep a single link.
        if (other.Links.Count > 0)
        {
            if (!this.IsJoinActivityInboundPort(other))
            {
                return false;
            }
        }

        if (this.Links.Count > 1)
        {
            return false;
        }

        if (other is not ActivityPortModel anotherPort)
        {
            return false;
        }

        if (!anotherPort.IsInbound)
        {
            return false;
        }

        // The target is known to be inbound by now, so this turns away links that start from an
        // inbound port.
        if (IsInbound == anotherPort.IsInbound)
        {
            return false;
        }

        return true;
    }

    private bool IsJoinActivityInboundPort(ILinkable other)
    {
        if (other is not ActivityPortModel anotherPort)
        {
            return false;
        }

        if (!anotherPort.IsInbound)
        {
            return false;
        }

        if (anotherPort.Parent is not ActivityNodeModelBase activityNodeModelBase)
        {
            return false;
        }

        var activityState = _state.Value.ActivitiesContainer.GetByKey(activityNodeModelBase.ActivityId);

        var activityUniqueName = activityState?.UniqueName;

        if (activityUniqueName is null)
        {
            return false;
        }

        // A gateway is recognised by comparing the activity's unique name with the full type name
        // of each gateway class.
        if (activityUniqueName != typeof(MergeGateway).FullName &&
            activityUniqueName != typeof(SyncGateway).FullName)
        {
            return false;
        }

        return true;
    }
}
