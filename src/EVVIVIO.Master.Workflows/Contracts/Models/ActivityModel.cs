using EVVIVIO.Master.Workflows.Contracts.Models.Parameters;
using EVVIVIO.Master.Workflows.Contracts.Models.Presentation;

namespace EVVIVIO.Master.Workflows.Contracts.Models;

public class ActivityModel
{
    public Guid Id { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
    public string UniqueName { get; set; }
    public List<ActivityParameter> Parameters { get; set; } = [];
    public List<ActivityResult> Results { get; set; } = [];
    public ActivityMetadata Metadata { get; set; }
}
