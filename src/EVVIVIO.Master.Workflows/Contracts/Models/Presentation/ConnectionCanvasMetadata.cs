namespace EVVIVIO.Master.Workflows.Contracts.Models.Presentation;

public class ConnectionCanvasMetadata
{
    public Guid Id { get; set; }
    public Guid SourcePortId { get; set; }
    public Guid TargetPortId { get; set; }
}
