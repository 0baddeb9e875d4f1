/*
 * Accepts a project template version when Version is empty or parses as a NuGet version, such as
 * "1.2.0" or "1.0.0-beta". Anything else, such as "abc", yields the localized version error.
 */
using FluentValidation;
using Microsoft.Extensions.Localization;
using NuGet.Versioning;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.RpaProjectTemplates;
using Master.Shared;

namespace Master.Models.Validators;

public class ProjectTemplateVersionModelValidator : AbstractValidator<ProjectTemplateVersionModel>
{
    public ProjectTemplateVersionModelValidator(
        IStringLocalizer<SharedResource> localizer)
    {
        RuleFor(x => x)
            .Must(x => string.IsNullOrEmpty(x.Version) || NuGetVersion.TryParse(x.Version, out _))
            .WithMessage(localizer["VersionValidationError"]);
    }
}
