using EVVIVIO.Master.Common.Models.ShedulerServiceModels;
using EVVIVIO.Master.Workflows.Contracts.Models;

namespace EVVIVIO.Master.Common.Models.ProcessServiceModels;

/// <summary>
/// What the process start job starts: a workflow schema, for a scheduler.
/// </summary>
public class ProcessStartJobModel
{
    public long ProcessId { get; set; }

    public WorkflowStartTypes StartType { get; set; }

    public ScheduleServiceModel? Schedule { get; set; }
}
