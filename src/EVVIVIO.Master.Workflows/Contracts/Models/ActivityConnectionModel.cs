using EVVIVIO.Master.Workflows.Contracts.Models.Presentation;

namespace EVVIVIO.Master.Workflows.Contracts.Models;

public class ActivityConnectionModel
{
    public Guid Id { get; set; }
    public Guid SourceId { get; set; }
    public Guid TargetId { get; set; }
    public string SourcePort { get; set; }
    public string TargetPort { get; set; }
    public ConnectionMetadata Metadata { get; set; }
}
