/*
 * Validates a new project template: Version may be empty but otherwise must parse as a NuGet
 * version, and Name is required. The two rules run independently, so one input can collect both
 * messages.
 */
using FluentValidation;
using Microsoft.Extensions.Localization;
using NuGet.Versioning;
using Master.ViewModels;
using Master.Shared;

namespace Master.Models.Validators;

public class ProjectTemplateViewModelCreateValidator : AbstractValidator<ProjectTemplateViewModelCreate>
{
    public ProjectTemplateViewModelCreateValidator(
        IStringLocalizer<SharedResource> localizer)
    {
        RuleFor(x => x)
            .Must(x => string.IsNullOrEmpty(x.Version) || NuGetVersion.TryParse(x.Version, out _))
            .WithMessage(localizer["VersionValidationError"]);

        RuleFor(x => x)
            .Must(x => !string.IsNullOrEmpty(x.Name))
            .WithMessage(localizer["FieldIsRequiredMessage", localizer["ProjectTemplate"]]);
    }
}
