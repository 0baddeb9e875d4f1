/*
 * Checks a profile edit so that each enabled external sign-in method (Active Directory, Kerberos,
 * OpenID) comes with its matching user identifier; a disabled method needs nothing.
 */
using FluentValidation;
using Master.Models.IdentityModel;
using Master.Resources;
using Master.Shared;
using Microsoft.Extensions.Localization;

namespace Master.Models.Validators
{
    public class UserEditFromProfileModelValidator : AbstractValidator<UserEditFromProfileModel>
    {
        public UserEditFromProfileModelValidator(IStringLocalizer<SharedResource> localizer)
        {
            // The rule is equivalent to "flag off or SID present": true with a null SID fails, and
            // false with a null SID passes.
            this.RuleFor(x => x)
                .Must(x => !x.ActiveDirectoryAuthentication
                    || x.ActiveDirectoryAuthentication && !String.IsNullOrEmpty(x.ActiveDirectoryUserSid))
                .WithMessage(localizer["ADUserRequiredErrorMessage"]);
            // This reuses the Active Directory message key, so KerberosAuthentication true with an
            // empty KerberosUserId fails with ADUserRequiredErrorMessage.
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
