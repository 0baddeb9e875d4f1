using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.Models.ShedulerServiceModels;
using EVVIVIO.Master.Common.SerializationTypes;

namespace EVVIVIO.Master.Common.Models.WorkItemsServiceModels;

/// <summary>
/// What the work item start job starts: a work definition, for a scheduler or a workflow block.
/// </summary>
public class WorkItemStartJobModel
{
    public long WorkDefinitionId { get; set; }

    public StartType StartType { get; set; }

    public long? ProcessId { get; set; }

    public string? BlockId { get; set; }

    public ParamsForSend? ParamsForSend { get; set; }

    public ScheduleServiceModel? Schedule { get; set; }
}
