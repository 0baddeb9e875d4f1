/*
 * Form model for an agent group with a required Name. The Create, Delete and Edit subclasses add
 * no members and only give each form its own type.
 */
using System.ComponentModel.DataAnnotations;

namespace Master.ViewModels;

public class AgentGroupViewModel
{
    public int Id { get; set; }
    [Required]
    [Display(Name = "Name")]
    public string? Name { get; set; }
    [Display(Name = "Description")]
    public string? Description { get; set; }
}

public class AgentGroupViewModelCreate : AgentGroupViewModel;

public class AgentGroupViewModelDelete : AgentGroupViewModel;

public class AgentGroupViewModelEdit : AgentGroupViewModel;
