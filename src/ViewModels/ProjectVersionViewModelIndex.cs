/*
 * Version form that includes an uploaded file. Model validation fails when EntryPoint is empty or
 * over 255 characters, or when FormFile is missing. Description and Version are optional.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Http;

namespace Master.ViewModels;

public class ProjectVersionViewModelIndex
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
    
    [DataType(DataType.Upload)]
    [Required]
    [Display(Name = "Project_ProjectRepository")]
    public IFormFile FormFile { get; set; }
}
