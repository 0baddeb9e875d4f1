/*
 * Form model for assigning agent groups to one access group. AgentGroups supplies the choices and
 * SelectedAgentGroups receives the chosen ids.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using System.ComponentModel.DataAnnotations;

namespace Master.ViewModels;

public class AccessGroupAgentGroupsViewModel
{
    public long GroupId { get; set; }
    [Display(Name = "AccessGroup")]
    public string? Name { get; set; }
    public IEnumerable<SelectListItem> AgentGroups { get; set; } = [];
    [Display(Name = "AgentGroup")]
    public List<long> SelectedAgentGroups { get; set; } = [];
}
