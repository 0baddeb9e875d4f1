/*
 * Form model for creating and editing an agent. It carries the validated agent fields, an optional
 * credential, screen size, host, notification settings and dependent tasks. It also holds option
 * lists for access groups, agent groups and notification statuses. The Edit and Create records add
 * no members and differ only as types.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using EVVIVIO.Master.Common.ViewModels;
using EVVIVIO.Master.Common.ViewModels.Abstractions;
using Microsoft.AspNetCore.Mvc.Rendering;

namespace Master.ViewModels.Agents
{
    public record AgentViewModel : IHasAccessGroupChoice
    {
        /// <summary>
        /// Browsable(false) hides Id from property grids and designers, but it still binds like any
        /// other property.
        /// </summary>
        [Browsable(false)]
        public int Id { get; set; }

        [Display(Name = "Name")]
        [MaxLength(100)]
        [Required]
        public string Name { get; set; }

        /// <summary>
        /// The agent's machine key: a Guid, with or without its hyphens.
        /// </summary>
        [Display(Name = "Agent_Key")]
        [RegularExpression(@"^[0-9A-Fa-f]{8}(-?[0-9A-Fa-f]{4}){3}-?[0-9A-Fa-f]{12}$")]
        [StringLength(36)]
        [Required]
        public string AgentKey { get; set; }

        [Display(Name = "Description")]
        public string Description { get; set; }

        [Display(Name = "Agent_WithCredential")]
        public bool WithCredential { get; set; }

        [Display(Name = "Login")]
        public string Login { get; set; }

        [Display(Name = "Password")]
        public string Password { get; set; }

        [Display(Name = "ScreenWidth")]
        public int? ScreenWidth { get; set; }

        [Display(Name = "ScreenHeight")]
        public int? ScreenHeight { get; set; }

        [Display(Name = "DeleteRequested")]
        public bool IsDeleted { get; set; }

        [Display(Name = "HostId")]
        public int? HostId { get; set; }

        [Display(Name = "NotificationEmail")]
        public string? NotificationEmail { get; set; }

        /// <summary>
        /// List properties start as empty instances so views can enumerate them without null
        /// checks, though model binding may replace them.
        /// </summary>
        public List<DependentWorkDefinitionInputViewModel> DependentTasks { get; set; } = new List<DependentWorkDefinitionInputViewModel>();

        [Display(Name = "AccessGroup")]
        public long? AccessGroupId { get; set; }
        
        /// <summary>
        /// AccessGroupsList and AgentGroupsList hold dropdown options only. The chosen values bind
        /// to AccessGroupId and SelectedAgentGroupIds.
        /// </summary>
        public List<SelectListItem> AccessGroupsList { get; set; } = new List<SelectListItem>();

        public List<SelectListItem> AgentGroupsList { get; set; } = new List<SelectListItem>();

        [Display(Name = "AgentGroups")]
        public List<long> SelectedAgentGroupIds { get; set; } = new();
        
        /// <summary>
        /// The chosen statuses bind separately to SelectedNotificationStatuses as strings.
        /// </summary>
        [Display(Name = "NotificationStatuses")]
        public List<SelectListItem> NotificationStatusesList { get; set; } = new();
        
        public bool IsDisabled { get; set; }

        public List<string> SelectedNotificationStatuses { get; set; } = new();
        
        public bool IsRobotErrorNotificationUsed { get; set; }
    }

    /// <summary>
    /// Record equality compares the List properties by reference, so two models with equal list
    /// contents are still unequal, and an Edit never equals a Create.
    /// </summary>
    public record AgentViewModelEdit : AgentViewModel
    {
    }

    public record AgentViewModelCreate : AgentViewModel
    {
    }
}
