/*
 * Validates a new project model with two rules. The first is the same private-item check used for
 * edits, which calls PrivateItemValidator.ValidateAsync with the current user. The second requires
 * Version to parse with TryParseNormalizeVersion.
 */
using FluentValidation;
using Microsoft.Extensions.Localization;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.RpaProjects;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Models;
using Master.Extensions;
using Master.Models.Validators;
using Master.Shared;

namespace Master.Api.Validators;

public class ProjectModelNewValidator : AbstractValidator<ProjectModelNew>
{
    private readonly IMasterUser _masterUser;

    public ProjectModelNewValidator(IStringLocalizer<SharedResource> localizer, IMasterUser masterUser)
    {
        _masterUser = masterUser;

        RuleFor(x => x)
            .MustAsync(async (x, cancellationToken) =>
                await PrivateItemValidator.ValidateAsync(_masterUser, x))
            .WithMessage(localizer["Project_IsPrivateOrAccessGroupRequired"]);

        // This rule runs even when the private-item rule fails, so one request can report both
        // localized errors.
        RuleFor(x => x)
            .Must(x => x.Version.TryParseNormalizeVersion(out _))
            .WithMessage(localizer["VersionValidationError"]);
    }
}
