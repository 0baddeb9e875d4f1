/*
 * Carries one agent plus the dropdown choices and selections an agent form needs: access groups,
 * notification statuses and dependent task data, along with flags for disabling the form, for
 * robot error notifications and for the current user's groups.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Mvc.Rendering;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.ViewModels;

namespace Master.Models.InputModels;

public class AgentInputModel
{
    public Agent? Agent { get; set; }

    public List<DependentWorkDefinitionInputViewModel>? DependentTasksData { get; set; }

    [Display(Name = "AccessGroupId")]
    public List<SelectListItem> GroupsList { get; set; } = new List<SelectListItem>();

    [Display(Name = "NotificationStatuses")]
    public List<SelectListItem> NotificationStatusesList { get; set; } = null!;

    public bool IsDisabled { get; set; }
    public List<string>? SelectedGroups { get; set; }
    public List<string>? SelectedNotificationStatuses { get; set; }

    public bool IsRobotErrorNotificationUsed { get; set; }
    public List<string>? CurrentUserGroups { get; set; }
}
