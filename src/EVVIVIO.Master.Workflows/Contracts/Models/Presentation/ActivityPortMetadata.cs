namespace EVVIVIO.Master.Workflows.Contracts.Models.Presentation;

public class ActivityPortMetadata
{
    public Guid Id { get; set; }
    public ActivityPortAlignment Alignment { get; set; }
}
