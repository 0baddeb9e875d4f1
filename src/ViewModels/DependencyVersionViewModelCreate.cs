/*
 * The create form adds a required uploaded file to the shared version fields.
 */
using Microsoft.AspNetCore.Http;
using System.ComponentModel.DataAnnotations;

namespace Master.ViewModels;

public record DependencyVersionViewModelCreate : DependencyVersionViewModel
{
    [Display(Name = "File")]
    [DataType(DataType.Upload)]
    [Required]
    public IFormFile File { get; set; }
}
