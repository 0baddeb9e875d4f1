using Master.Resources;
using Master.ViewModels.Tasks;
using Microsoft.AspNetCore.Mvc.Rendering;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace Master.ViewModels;

/// <summary>
/// Form model for a task page. Being a record, two instances compare equal when all their property
/// values are equal, including the list references.
/// </summary>
public record TaskViewModel
{
    /// <summary>
    /// Task identification
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// Name of task.
    /// </summary>
    [MaxLength(100)]
    [Required]
    [Display(Name = "Name")]
    public string Name { get; set; }

    /// <summary>
    /// Description of task.
    /// </summary>
    [Display(Name = "Description")]
    public string Description { get; set; }

    /// <summary>
    /// Project ID.
    /// </summary>
    [Display(Name = "Project")]
    [Browsable(false)]
    public int ProjectId { get; set; }

    /// <summary>
    /// ProjectVersion ID if is is used.
    /// </summary>
    [Display(Name = "UsedProjectVersionId")]
    public int? UsedProjectVersionId { get; set; }

    /// <summary>
    /// Used task queue.
    /// </summary>
    [Display(Name = "TaskQueue")]
    public int? TaskQueueId { get; set; }

    /// <summary>
    /// Maximum of failed elements in task queue
    /// </summary>
    [Display(Name = "TaskQueue_MaxUnhandledElements")]
    public int? TaskQueueMaxUnhandledElements { get; set; }

    /// <summary>
    /// Start timeout of task queue
    /// </summary>
    [Display(Name = "TaskQueue_StartTimeout")]
    public int? TaskQueueStartTimeout { get; set; }

    /// <summary>
    /// Maximum execution time of task before it can be terminated
    /// </summary>
    [Display(Name = "Task_ExecutionTimeout")]
    public int? ExecutionTimeout { get; set; }

    /// <summary>
    /// Value indication if same task can be launched multiple times at the same time (repeated).
    /// </summary>
    [Display(Name = "RepeatTask")]
    public bool IsRepeatable { get; set; }

    /// <summary>
    /// Value indication if detaliled log should be created.
    /// </summary>
    [Display(Name = "Task_IsDetailedLog")]
    public bool IsDetailedLog { get; set; }

    /// <summary>
    /// Value indication if task was updated (and deleted in current state).
    /// </summary>
    [Display(Name = "DeleteRequested")]
    public bool IsDeleted { get; set; }

    /// <summary>
    /// Value indication if task will be launched in a session of Agent's user.
    /// </summary>
    [Display(Name = "CreateSession")]
    [DefaultValue(false)]
    public bool CreateSession { get; set; }

    /// <summary>
    /// List of params for single task.
    /// </summary>
    public List<TaskParamViewModel> TaskParams { get; set; }

    /// <summary>
    /// List IDs of agents which should be bound to task.
    /// </summary>
    [Display(Name = "Agents")]
    public List<int> AgentIds { get; set; }

    /// <summary>
    /// List IDs of agent groups which should be bound to task.
    /// </summary>
    [Display(Name = "AgentGroups")]
    public List<int> AgentGroupIds { get; set; }

    /// <summary>
    /// Users group Id.
    /// </summary>
    [Display(Name = "AccessGroup")]
    public int? GroupId { get; set; }

    /// <summary>
    /// Choices for the access group drop-down; the selected value binds to GroupId.
    /// </summary>
    [Display(Name = "AccessGroupId")]
    public List<SelectListItem> GroupsList { get; set; }

    /// <summary>
    /// Drop-down choices for ProjectId. Left null by the constructor, so it must be set before the
    /// view renders.
    /// </summary>
    public SelectList ProjectsSelectList { get; set; }

    /// <summary>
    /// Agent choices; each item also carries its group text so the page can show it beside the
    /// agent.
    /// </summary>
    public List<AgentListItemViewModel> AgentsSelectList { get; set; }

    public List<AgentGroupListItemViewModel> AgentGroupsSelectList { get; set; }

    /// <summary>
    /// Left null by the constructor like the other SelectList properties.
    /// </summary>
    public SelectList DataSelectList { get; set; }

    /// <summary>
    /// Drop-down choices for TaskQueueId.
    /// </summary>
    public SelectList TaskQueueSelectList { get; set; }

    /// <summary>
    /// Starts the lists empty so views can enumerate them without null checks. AgentIds and
    /// AgentGroupIds stay null until binding fills them.
    /// </summary>
    public TaskViewModel()
    {
        TaskParams = [];
        GroupsList = [];
        AgentsSelectList = [];
        AgentGroupsSelectList = [];
    }
}


/// <summary>
/// Select item for an agent, extended with its group text.
/// </summary>
public class AgentListItemViewModel : SelectListItem
{
    public string Groups { set; get; }

    public string GroupNames { set; get; }
}

/// <summary>
/// Select item for an agent group, extended with its access group text.
/// </summary>
public class AgentGroupListItemViewModel : SelectListItem
{
    public string AccessGroups { set; get; }
}
