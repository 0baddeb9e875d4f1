/*
 * Shows a project template before deletion, giving its access group by name rather than by id, and
 * that name may be null.
 */
using System.ComponentModel.DataAnnotations;

namespace Master.ViewModels
{
    public sealed class ProjectTemplateViewModelDelete
    {
        public int Id { get; set; }

        [Display(Name = "ProjectTemplate_Name")]
        public string Name { get; set; } = null!;

        [Display(Name = "Description")]
        public string? Description { get; set; }

        [Display(Name = "AccessGroup")]
        public string? AccessGroupName { get; set; }
    }
}
