/*
 * Binds the version form of a project template, including an uploaded file.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Mvc.Rendering;
using EVVIVIO.Master.Common.Models.Entities;

namespace Master.ViewModels
{
    public class ProjectTemplateVersionViewModelIndex 
    {
        public int Id { get; set; }

        public int TemplateId { get; set; }

        [Display(Name = "Description")]
        public string? Description { get; set; }

        [MaxLength(255)]
        [Display(Name = "ProjectTemplate_FileName")]
        [Required]
        public string? FileName { get; set; }

        [Display(Name = "Version")]
        public string? Version { get; set; }

        [Display(Name = "ProjectTemplate_ProjectTemplateRepository")]
        [DataType(DataType.Upload)]
        [Required]
        public IFormFile? FormFile { get; set; }
    }
}
