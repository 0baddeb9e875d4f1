/*
 * Form fields shared by the dependency version create and edit forms.
 */
using System.ComponentModel.DataAnnotations;
using Master.Resources;

namespace Master.ViewModels;

public record DependencyVersionViewModel
{
    public DependencyDependencyVersionsViewModel Dependency { get; set; }
    /// <summary>
    /// Requires two to six dot-separated numeric parts of up to ten digits each, plus an optional
    /// hyphen suffix that starts with a letter. For example, 1.2.3-beta1 passes, but a bare 1
    /// fails.
    /// </summary>
    [Display(Name = "Version")]
    [Required]
    [RegularExpression(@"^\d{1,10}(\.\d{1,10}){1,5}(?:-(?:([a-zA-Z])+)[\d\.\w-]{1,20})?$", ErrorMessageResourceName =
        nameof(ValidationMessages.InvalidVersionAttribute),
        ErrorMessageResourceType = typeof(ValidationMessages))]
    public string? Version { get; set; }
    [Display(Name = "License")]
    [MaxLength(450)]
    public string? License { get; set; }
    [Display(Name = "Authors")]
    [MaxLength(450)]
    public string? Authors { get; set; }
}
