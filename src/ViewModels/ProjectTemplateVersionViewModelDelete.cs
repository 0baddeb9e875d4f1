/*
 * Identifies a template version to delete by its own id, its owning template id and its version
 * text.
 */
using System.ComponentModel.DataAnnotations;

namespace Master.ViewModels
{
    public class ProjectTemplateVersionViewModelDelete
    {
        public int Id { get; set; }

        public int TemplateId { get; set; }

        [Display(Name = "Version")]
        public string Version { get; set; } = null!;
    }
}
