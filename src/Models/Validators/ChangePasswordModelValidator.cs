/*
 * Requires the old password only when the form's user name matches the current user's login,
 * ignoring case, so changing your own password needs it while changing another account's does not.
 */
using FluentValidation;
using EVVIVIO.Master.Common.Identity;
using Master.Shared;
using Master.Models.IdentityModel;
using Microsoft.Extensions.Localization;

namespace Master.Models.Validators
{
    public class ChangePasswordModelValidator : AbstractValidator<ChangePasswordModel>
    {
        public ChangePasswordModelValidator(IMasterUser user, IStringLocalizer<SharedResource> localizer)
        {
            RuleFor(x => x.OldPassword)
                .Must((x, _) => !string.IsNullOrEmpty(x.OldPassword) || !x.UserName.Equals(user.Login, 
                    StringComparison.OrdinalIgnoreCase))
                .WithMessage(string.Format(localizer["FieldRequiredErrorMessage"], $"{localizer["InputModel_OldPassword"]}"));
        }
    }
}
