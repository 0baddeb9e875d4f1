using EVVIVIO.Master.Workflows.Contracts.Models.Enums;

namespace EVVIVIO.Master.Workflows.Contracts.Models;

public class BlockInterface
{
    public List<ActivityPort> Ports { get; set; } = [];
    public bool HasErrorPath { get; set; }
    public PortCompositions PortComposition { get; set; }
}
