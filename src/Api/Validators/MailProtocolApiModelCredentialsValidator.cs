/*
 * Validates protocol credentials whose requirements depend on AnonymousAuthentication and
 * Protocol. Anonymous authentication drops the login and password requirements but makes the email
 * required, and Exchange also requires an email. The login length limit applies in every case.
 */
using System;
using FluentValidation;
using Master.Models.Validators;
using Microsoft.Extensions.Localization;
using EVVIVIO.Master.Contracts.Models;
using EVVIVIO.Master.Contracts.Models.Enums;

namespace Master.Api.Validators
{
    public sealed class MailProtocolApiModelCredentialsValidator : AbstractValidator<MailProtocolApiModel>
    {
        public MailProtocolApiModelCredentialsValidator(MailValidator mailValidator, IStringLocalizer<Shared.SharedResource> localizer)
        {
            RuleFor(x => x.Email).SetValidator(mailValidator).When(x => !string.IsNullOrEmpty(x.Email));
            // With anonymous authentication no login is required, so the email becomes the
            // required identifying field. Exchange requires it regardless of the authentication
            // mode.
            RuleFor(x => x.Email).Must(x => !string.IsNullOrEmpty(x)).When(x => x.Protocol == MailProtocols.Exchange || x.AnonymousAuthentication)
                .WithMessage(localizer["FieldIsRequiredMessage", localizer["Email"]]);
            RuleFor(x => x.Login).Must(x => !string.IsNullOrEmpty(x)).When(x => !x.AnonymousAuthentication).WithMessage(localizer["FieldIsRequiredMessage", localizer["Login"]]);
            // Unlike the required rule, this limit has no condition and applies even under
            // anonymous authentication.
            RuleFor(x => x.Login).Must(x => string.IsNullOrEmpty(x) || (x.Length <= 100)).WithMessage(String.Format(Resources.ValidationMessages.MaxLengthAttribute, localizer["Login"], 100));
            RuleFor(x => x.Password).Must(x => !string.IsNullOrEmpty(x)).When(x => !x.AnonymousAuthentication).WithMessage(localizer["FieldIsRequiredMessage", localizer["Password"]]);
        }
    }
}
