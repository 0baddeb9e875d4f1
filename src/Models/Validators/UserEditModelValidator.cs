/*
 * Validates a user edit: at least one role must be assigned, and, as in the profile edit
 * validator, each enabled Active Directory, Kerberos or OpenID sign-in needs its identifier, while
 * a disabled method needs none.
 */
using FluentValidation;
using Master.Models.IdentityModel;
using Master.Resources;
using Master.Shared;
using Microsoft.Extensions.Localization;

namespace Master.Models.Validators
{
    public class UserEditModelValidator : AbstractValidator<UserEditModel>
    {
        public UserEditModelValidator(IStringLocalizer<SharedResource> localizer)
        {
            // An empty UserRoles collection fails with RoleRequiredErrorMessage.
            this.RuleFor(x => x)
                .Must(x => x.UserRoles.Count > 0)
                .WithMessage(localizer["RoleRequiredErrorMessage"]);

            this.RuleFor(x => x)
                .Must(x => !x.ActiveDirectoryAuthentication
                    || x.ActiveDirectoryAuthentication && !String.IsNullOrEmpty(x.ActiveDirectoryUserSid))
                .WithMessage(localizer["ADUserRequiredErrorMessage"]);
            // Kerberos failures reuse the Active Directory message key, so the two cases show the
            // same text.
            this.RuleFor(x => x)
                .Must(x => !x.KerberosAuthentication
                    || x.KerberosAuthentication && !String.IsNullOrEmpty(x.KerberosUserId))
                .WithMessage(localizer["ADUserRequiredErrorMessage"]);
            this.RuleFor(x => x)
                .Must(x => !x.OpenIDAuthentication
                    || x.OpenIDAuthentication && !String.IsNullOrEmpty(x.OpenIDUserId))
                .WithMessage(localizer["OpenIDUserIdRequiredErrorMessage"]);
        }
    }
}
