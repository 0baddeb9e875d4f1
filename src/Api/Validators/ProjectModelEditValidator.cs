/*
 * Validates a project edit model by passing the whole model and the injected current user to
 * PrivateItemValidator.ValidateAsync. A false result adds one error, with text that the localizer
 * looks up under the Project_IsPrivateOrAccessGroupRequired key.
 */
using FluentValidation;
using Microsoft.Extensions.Localization;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.RpaProjects;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Models;
using Master.Models.Validators;
using Master.Shared;

namespace Master.Api.Validators;

public class ProjectModelEditValidator : AbstractValidator<ProjectModelEdit>
{
    private readonly IMasterUser _masterUser;

    public ProjectModelEditValidator(IStringLocalizer<SharedResource> localizer, IMasterUser masterUser)
    {
        _masterUser = masterUser;

        RuleFor(x => x)
            .MustAsync(async (x, cancellationToken) =>
                await PrivateItemValidator.ValidateAsync(_masterUser, x))
            .WithMessage(localizer["Project_IsPrivateOrAccessGroupRequired"]);
    }
}
