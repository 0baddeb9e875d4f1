/*
 * Confirmation data for deleting a version. DependentTasks has no initialiser, so it stays null
 * until something assigns it.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Master.ViewModels;

public class ProjectVersionViewModelDelete
{
    public int Id { get; set; }
    public int ProjectId { get; set; }
    [Display(Name = "Version")]
    public string Version { get; set; }
    public Dictionary<int, string> DependentTasks { get; set; }
}
