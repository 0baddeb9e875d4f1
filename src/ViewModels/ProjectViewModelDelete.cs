/*
 * Confirmation data for deleting a project. DependentWorkDefinitions maps long ids to names and
 * has no initialiser, so it stays null until it is set.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Master.ViewModels;

public sealed class ProjectViewModelDelete
{
    public long Id { get; set; }
    [Display(Name = "Project_Name")]
    public string Name { get; set; }
    [Display(Name = "Description")]
    public string Description { get; set; }
    [Display(Name = "AccessGroup")]
    public long? AccessGroupId { get; set; }
    public Dictionary<long, string> DependentWorkDefinitions { get; set; }
}
