/*
 * Collects a new project template's name, description, type, optional access group and first
 * uploaded file with its file name and version.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Mvc.Rendering;
using EVVIVIO.Master.Common.ViewModels.Abstractions;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.Models.Entities;
using DataType = System.ComponentModel.DataAnnotations.DataType;

namespace Master.ViewModels
{
    public sealed class ProjectTemplateViewModelCreate : IHasAccessGroupChoice
    {
        public int Id { get; set; }

        [MaxLength(100)]
        [Required]
        [Display(Name = "ProjectTemplate_Name")]
        public string Name { get; set; } = null!;

        [Display(Name = "Description")]
        public string? Description { get; set; }

        [Display(Name = "AccessGroup")]
        public long? AccessGroupId { get; set; }

        [Display(Name = "ProjectTemplate_ProjectTemplateRepository")]
        [DataType(DataType.Upload)]
        [Required]
        public IFormFile? TemplateRepository { get; set; }

        [MaxLength(255)]
        [Display(Name = "ProjectTemplate_FileName")]
        [Required]
        public string? FileName { get; set; }

        /// <summary>
        /// Version carries no validation, so it may be left empty.
        /// </summary>
        [Display(Name = "Version")]
        public string? Version { get; set; }

        public DateTime LastEditDate { get; set; }

        [Display(Name = "ProjectTemplate_TemplateType")]
        public ProjectTemplateType TemplateType { get; set; }

        [Display(Name = "AccessGroupId")]
        public List<SelectListItem> AccessGroupsList { get; set; } = 
            new List<SelectListItem>();
    }
}
