using EVVIVIO.Master.Workflows.Contracts.Models;
using EVVIVIO.Master.Workflows.Contracts.Models.Enums;
using EVVIVIO.Master.Workflows.Contracts.Models.Parameters;
using EVVIVIO.Master.Workflows.Contracts.Models.Presentation;

namespace EVVIVIO.Master.Workflows.Core.Engine;

/// <summary>
/// Builds the definitions of the activities: an inbound port on top (it takes every outcome), the
/// success port at the bottom, a "no" port (Failure) on the right, an error port on the left. The
/// designer counts Completed, Success and Error as inbound outcomes, so the outgoing ports carry
/// outbound ones: Undefined for the plain way on, Unexpected for the error path.
/// </summary>
public static class ActivityDefinitions
{
    public static readonly ActivityPort In = new(ActivityPortAlignment.Top, PortOutcomes.Completed);
    public static readonly ActivityPort Success = new(ActivityPortAlignment.Bottom, PortOutcomes.Undefined);
    public static readonly ActivityPort No = new(ActivityPortAlignment.Right, PortOutcomes.Failure);
    public static readonly ActivityPort Error = new(ActivityPortAlignment.Left, PortOutcomes.Unexpected);

    public static ActivityDefinition Create<TActivity>(string name, string description, ActivityPort[] ports,
        ActivityParameter[]? parameters = null, ActivityResult[]? results = null, PortCompositions composition = PortCompositions.XOR) => new()
    {
        UniqueName = typeof(TActivity).FullName!,
        Name = name,
        Description = description,
        ActivityInterface = new ActivityInterface { DisplayName = name, Parameters = [.. parameters ?? []], Results = [.. results ?? []] },
        BlockInterface = new BlockInterface { Ports = [.. ports], HasErrorPath = ports.Contains(Error), PortComposition = composition },
    };
}
