/*
 * Edits a template version's metadata; FileName and Version use the required modifier, so every
 * object initializer must set them, and validation also demands a FileName of at most 255
 * characters.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Mvc.Rendering;
using EVVIVIO.Master.Common.Models.Entities;

namespace Master.ViewModels
{
    public class ProjectTemplateVersionViewModelEdit
    {
        public int Id { get; set; }

        public int TemplateId { get; set; }

        [Display(Name = "Description")]
        public string? Description { get; set; }

        [MaxLength(255)]
        [Display(Name = "ProjectTemplate_FileName")]
        [Required]
        public required string FileName { get; set; }

        [Display(Name = "Version")]
        public required string Version { get; set; }
    }
}
