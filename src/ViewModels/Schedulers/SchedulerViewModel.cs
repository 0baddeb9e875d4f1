/*
 * Scheduler form models link a schedule definition to an optional work definition id and an
 * optional workflow schema id. They also hold an author time-zone offset, an active flag and
 * access-group choices. The create and edit variants add nothing, and the delete model carries
 * names rather than ids.
 */
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.Models.Entities;

namespace Master.ViewModels.Schedulers;
public class SchedulerViewModel
{
    public long Id { get; set; }

    public long ScheduleDefinitionId { get; set; }

    public long? WorkDefinitionId { get; set; } = null;

    public long? WorkflowSchemaId { get; set; } = null;

    /// <summary>
    /// Validation accepts whole numbers from -12 to 14 inclusive, so 14 passes and -13 fails.
    /// </summary>
    [Range(-12, 14, ErrorMessage = "Scheduler_AuthorTimeZoneOffset_ErrorMessage")]
    [Display(Name = "Scheduler_AuthorTimeZoneOffset")]
    public int AuthorTimeZoneOffset { get; set; }

    public bool IsActive { get; set; }

    [Display(Name = "AccessGroup")]
    public long? AccessGroupId { get; set; }

    /// <summary>
    /// Dropdown options start empty, so the caller must fill them before the form is shown.
    /// </summary>
    [Display(Name = "AccessGroupId")]
    public List<SelectListItem> AccessGroupsList { get; set; } = [];
}

public class SchedulerViewModelCreate : SchedulerViewModel
{
    
}

public class SchedulerViewModelDelete
{
    public long Id { get; set; }

    [Display(Name="Task")]
    public string? WorkDefinitionName { get; set; }

    [Display(Name="ScheduleType")]
    public string ScheduleDefinitionName { get; set; } = null!;

    [Display(Name = "AuthorTimeZoneOffset")]
    public int AuthorTimeZoneOffset { get; set; }

    [Display(Name = "IsActive")]
    public bool IsActive { get; set; }
}

public class SchedulerViewModelEdit : SchedulerViewModel
{
    
}
