using EVVIVIO.Master.Workflows.Contracts.Models;

namespace EVVIVIO.Master.Workflows.Contracts.Models.Presentation;

public class ActivityMetadata
{
    public ActivityCanvasMetadata Block { get; set; }

    /// <summary>
    /// A visible block at the origin with one port for each port of the definition.
    /// </summary>
    public static ActivityMetadata DefaultActivityMetadata(ActivityDefinition definition) => new()
    {
        Block = new ActivityCanvasMetadata
        {
            Id = Guid.NewGuid(),
            Ports = definition.BlockInterface.Ports
                .Select(p => new ActivityPortMetadata { Id = Guid.NewGuid(), Alignment = p.Allignment })
                .ToList()
        }
    };
}
