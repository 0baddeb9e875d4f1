using EVVIVIO.Master.Workflows.Contracts.Models.Parameters;

namespace EVVIVIO.Master.Workflows.Contracts.Models;

public class ActivitySequenceModel
{
    public List<ActivityModel> Activities { get; set; } = [];
    public List<ActivityConnectionModel> Connections { get; set; } = [];
    public List<ActivityParameter> Parameters { get; set; } = [];
}
