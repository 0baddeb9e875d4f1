using EVVIVIO.Master.Workflows.Contracts.Models.Parameters;

namespace EVVIVIO.Master.Workflows.Contracts.Models;

public class ActivityInterface
{
    public string DisplayName { get; set; }
    public List<ActivityParameter> Parameters { get; set; } = [];
    public List<ActivityResult> Results { get; set; } = [];
}
