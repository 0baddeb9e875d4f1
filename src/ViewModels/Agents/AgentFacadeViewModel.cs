/*
 * Holds an agent's editable fields for a form or list, with data-annotation attributes supplying
 * validation limits and display labels.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using EVVIVIO.Master.Common.ViewModels.Lists;

namespace Master.ViewModels.Agents;

public record AgentFacadeViewModel
{
    /// <summary>
    /// Browsable(false) keeps the identifier out of designer or property-grid views that honour the
    /// attribute.
    /// </summary>
    [Browsable(false)]
    public int Id { get; set; }

    [MaxLength(100)]
    [Required]
    [Display(Name = "Name")]
    public string? Name { get; set; }

    /// <summary>
    /// Validation rejects a missing key or one longer than 36 characters.
    /// </summary>
    [StringLength(36)]
    [Required]
    [Display(Name = "Agent_Key")]
    public string? AgentKey { get; set; }

    [Display(Name = "Description")]
    public string? Description { get; set; }

    [Display(Name = "HostId")]
    public string? Host { get; set; }

    [Display(Name = "AccessGroup")]
    public string? Group { get; set; }

    [Display(Name = "AgentGroups")]
    public List<AgentGroupInfo> AgentGroups { get; set; }

    public bool IsRobotErrorNotificationUsed { get; set; }

    [Display(Name = "NotificationEmail")]
    public string? NotificationEmail { get; set; }

    /// <summary>
    /// Unlike AgentGroups, this list is not created by the constructor, so it stays null until
    /// assigned.
    /// </summary>
    [Display(Name = "NotificationStatuses")]
    public List<string> NotificationStatuses { get; set; }

    [Display(Name = "Agent_WithCredential")]
    public bool WithCredential { get; set; }

    [Display(Name = "Login")]
    public string? Login { get; set; }

    [Display(Name = "Password")]
    public string? Password { get; set; }

    [Display(Name = "ScreenWidth")]
    public int? ScreenWidth { get; set; }

    [Display(Name = "ScreenHeight")]
    public int? ScreenHeight { get; set; }

    public List<EVVIVIO.Master.Common.ViewModels.DependentWorkDefinitionInputViewModel> DependentTasks { get; set; }

    public AgentFacadeViewModel()
    {
        // Only AgentGroups is initialised here, so callers can add groups without a null check.
        AgentGroups = new List<AgentGroupInfo>();
    }
}
