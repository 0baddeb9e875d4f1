using EVVIVIO.Master.Common.Models.Enums;

namespace EVVIVIO.Master.Common.ViewModels.Lists;

/// <summary>
/// The status of the last run of a work definition row.
/// </summary>
public class WorkDefinitionListStatusItem
{
    public WorkStatus? Status { get; set; }

    public DateTime? StatusTime { get; set; }
}
