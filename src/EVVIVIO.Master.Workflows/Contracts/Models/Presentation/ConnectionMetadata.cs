namespace EVVIVIO.Master.Workflows.Contracts.Models.Presentation;

public class ConnectionMetadata
{
    public ConnectionCanvasMetadata Link { get; set; }
}
