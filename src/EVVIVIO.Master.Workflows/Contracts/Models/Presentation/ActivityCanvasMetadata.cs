namespace EVVIVIO.Master.Workflows.Contracts.Models.Presentation;

public class ActivityCanvasMetadata
{
    public Guid Id { get; set; }
    public float CoordinateX { get; set; }
    public float CoordinateY { get; set; }
    public bool IsHidden { get; set; }
    public List<ActivityPortMetadata> Ports { get; set; } = [];
}
