/*
 * Checks a user model with whole-object rules: the user needs at least one role, and each enabled
 * Active Directory, Kerberos or OpenID sign-in needs its matching non-empty user identifier. The
 * Kerberos rule reuses the Active Directory message key.
 */
using FluentValidation;
using Master.Models.InputModels;
using Master.Shared;
using Microsoft.Extensions.Localization;

namespace Master.Models.Validators;

public class UserInputModelValidator : AbstractValidator<IUserModel>
{
    public UserInputModelValidator(IStringLocalizer<SharedResource> localizer)
    {
        RuleFor(x => x)
            .Must(x => x.UserRoles.Count > 0)
            .WithMessage(localizer["RoleRequiredErrorMessage"]);

        // A disabled flag always passes, so only an enabled flag with a null or empty SID fails.
        RuleFor(x => x)
            .Must(x => !x.ActiveDirectoryAuthentication || (x.ActiveDirectoryAuthentication && !string.IsNullOrEmpty(x.ActiveDirectoryUserSid)))
            .WithMessage(localizer["ADUserRequiredErrorMessage"]);
        
        RuleFor(x => x)
            .Must(x => !x.KerberosAuthentication || (x.KerberosAuthentication && !string.IsNullOrEmpty(x.KerberosUserId)))
            .WithMessage(localizer["ADUserRequiredErrorMessage"]);
        
        RuleFor(x => x)
            .Must(x => !x.OpenIDAuthentication || (x.OpenIDAuthentication && !string.IsNullOrEmpty(x.OpenIDUserId)))
            .WithMessage(localizer["OpenIDUserIdRequiredErrorMessage"]);
    }
}
