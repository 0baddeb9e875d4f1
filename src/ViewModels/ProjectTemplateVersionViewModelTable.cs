/*
 * Represents one row of a project template's version list, built from a stored version entity plus
 * a flag saying whether that version is the active one.
 */
using System.ComponentModel.DataAnnotations;
using EVVIVIO.Master.Common.Models.Entities;

namespace Master.ViewModels
{
    public sealed class ProjectTemplateVersionViewModelTable
    {
        public long Id { get; set; }

        public bool IsActive { get; set; }

        [Display(Name = "Version")]
        [RegularExpression(@"\d+(\.\d+){0,3}", ErrorMessage = "VersionRegularExpressionErrorMessage")]
        public string Version { get; set; } = null!;

        [Display(Name = "Description")]
        public string? Description { get; set; } = null!;

        [MaxLength(255)]
        [Required]
        [Display(Name = "ProjectTemplate_FileName")]
        public string FileName { get; set; } = null!;

        public DateTime CreatedOn { get; set; }

        public string? CreatedBy { get; set; }


        /// <summary>
        /// The parameterless form lets model binding create instances.
        /// </summary>
        public ProjectTemplateVersionViewModelTable()
        {
        }

        /// <summary>
        /// Copies the entity's id, version, description, file name and audit fields; IsActive comes
        /// from the caller and defaults to false.
        /// </summary>
        public ProjectTemplateVersionViewModelTable(RpaProjectTemplateVersion templateVersion, bool isActive = false)
        {
            Id = templateVersion.Id;
            Version = templateVersion.Version;
            Description = templateVersion.Description;
            FileName = templateVersion.FileName;
            CreatedBy = templateVersion.CreatedBy;
            CreatedOn = templateVersion.CreatedOn;
            IsActive = isActive;
        }
    }
}
