/*
 * Form data for saving a process: optional Id, name, scheme JSON, whether to start execution, and
 * the chosen access group with its list of choices.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using System.ComponentModel.DataAnnotations;

namespace Master.Models.InputModels;

public class ProcessInputModel
{
    public long? Id { get; set; }
    public string Name { get; set; }
    public string? SchemeJson { get; set; }
    public bool StartExecution { get; set; }
    [Display(Name = "AccessGroup")]
    public long? AccessGroupId { get; set; }
    [Display(Name = "AccessGroupId")]
    public List<SelectListItem>? AccessGroupsList { get; set; }
}
