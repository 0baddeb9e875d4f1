/*
 * Edits a project version without a file. EntryPoint is required and capped at 255 characters;
 * Description and Version have no validation.
 */
using System.ComponentModel.DataAnnotations;

namespace Master.ViewModels;

public class ProjectVersionViewModelEdit
{
    public int Id { get; set; }
    public int ProjectId { get; set; }
    [Display(Name = "Description")]
    public string Description { get; set; }
    [MaxLength(255)]
    [Required]
    [Display(Name = "Project_EntryPoint")]
    public string EntryPoint { get; set; }
    [Display(Name = "Version")]
    public string Version { get; set; }
}
