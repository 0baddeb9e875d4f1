using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using Master.ViewModels.Utils;
using Microsoft.AspNetCore.Mvc.Rendering;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.ViewModels.Abstractions;

namespace Master.ViewModels.WorkDefinitions;

/// <summary>
/// Base class that defines the model for workdefinition information
/// </summary>
/// <remarks>
/// Needed to create a detail that is hierarchical
/// </remarks>
public record WorkDefinitionViewModel : IHasAccessGroupChoice
{
    /// <summary>
    /// Gets or sets the unique identifier
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// Gets or sets the name
    /// </summary>
    [MaxLength(50), Required, Display(Name = "Name")]
    public string? Name { get; set; }

    /// <summary>
    /// Gets or sets the description of the work definition
    /// </summary>
    [Display(Name = "Description")]
    public string? Description { get; set; }

    /// <summary>
    /// Gets or sets the identifier of the project
    /// </summary>
    [Display(Name = "Project"), Browsable(false)]
    public int ProjectId { get; set; }

    /// <summary>
    /// Gets or sets the identifier of the project version used
    /// If null, the project will always use the latest version
    /// </summary>
    [Display(Name = "UsedProjectVersionId")]
    public int? UsedProjectVersionId { get; set; }

    /// <summary>
    /// Gets or sets the identifier of the work queue
    /// </summary>
    [Display(Name = "TaskQueue")]
    public int? WorkQueueId { get; set; }

    /// <summary>
    /// Gets or sets the maximum number of unhandled elements of the work queue
    /// </summary>
    [Display(Name = "TaskQueue_MaxUnhandledElements")]
    public int? WorkQueueMaxUnhandledElements { get; set; }

    /// <summary>
    /// Gets or sets the time that the agent waits in seconds before starting to read the work items
    /// </summary>
    [Display(Name = "TaskQueue_StartTimeout")]
    public int? WorkQueueStartTimeout { get; set; }

    /// <summary>
    /// Gets or sets the timeout for the execution of the task
    /// </summary>
    [Display(Name = "Task_ExecutionTimeout")]
    public int? ExecutionTimeout { get; set; }

    /// <summary>
    /// Gets or sets a boolean that determines whether the work definition is repeated
    /// </summary>
    [Display(Name = "RepeatTask")]
    public bool IsRepeatable { get; set; } = false;

    /// <summary>
    /// Gets or sets the logging mode for agents starting a task for this automation.
    /// </summary>
    [Display(Name = "LoggingMode")]
    public StatusLog LoggingMode { get; set; }

    /// <summary>
    /// Gets or sets the logging mode options used for a dropwdown list.
    /// </summary>
    public List<SelectListItem>? LoggingMods { get; set; }

    /// <summary>
    /// Gets or sets a boolean that determines whether the work definition will be deleted on the next pool
    /// </summary>
    [Display(Name = "DeleteRequested")]
    public bool IsDeleted { get; set; } = false;

    /// <summary>
    /// Gets or sets a boolean that determines whether the work definition will create a sesssion for the agent
    /// </summary>
    [Display(Name = "CreateSession"), DefaultValue(false)]
    public bool CreateSession { get; set; }

    /// <summary>
    /// Parameters for this work definition; starts as an empty list, so a model built without
    /// parameters still enumerates safely.
    /// </summary>
    public List<WorkDefinitionParamViewModel> WorkDefinitionParams { get; set; } = [];
    /// <summary>
    /// Identifier of the access group this work definition belongs to; null when none is chosen.
    /// Its choices come from AccessGroupsList, which holds only the groups available to the user.
    /// </summary>
    [Display(Name = "AccessGroup")]public long? AccessGroupId { get; set; }


    /// <summary>
    /// The list of available access groups for the user
    /// </summary>
    [Display(Name = "AccessGroupId")]
    public List<SelectListItem> AccessGroupsList { get; set; } = [];

    /// <summary>
    /// The list of agent group id's this work definition has
    /// </summary>
    [Display(Name = "AgentGroups")]
    public List<long> AgentGroupIds { get; set; } = null!;

    /// <summary>
    /// List of agent groups the user has access to the select from
    /// </summary>
    public List<AccessGroupSelectListItem> AgentGroupsSelectList { get; set; } = [];
    /// <summary>
    /// List of projects the user has access to the select from
    /// </summary>
    public List<AccessGroupSelectListItem> ProjectsSelectList { get; set; } = [];

    /// <summary>
    /// List of project versions the user has access to the select from
    /// </summary>
    public List<AccessGroupSelectListItem> ProjectVersionsSelectList { get; set; } = [];

    /// <summary>
    /// List of RPA parameters the user has access to the select from
    /// </summary>
    public List<AccessGroupSelectListItem> RpaParameterSelectList { get; set; } = [];

    /// <summary>
    /// List of work queues the user has access to the select from
    /// </summary>
    public List<AccessGroupSelectListItem> WorkQueueSelectList { get; set; } = [];
}
