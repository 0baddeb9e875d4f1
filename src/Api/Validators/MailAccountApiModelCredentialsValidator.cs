/*
 * Checks mail account credentials. The email format is checked only when an email is supplied, the
 * login is required and limited to 100 characters, and the password is required.
 */
using System;
using FluentValidation;
using Master.Models.Validators;
using Microsoft.Extensions.Localization;
using EVVIVIO.Master.Contracts.Models;

namespace Master.Api.Validators
{
    public sealed class MailAccountApiModelCredentialsValidator : AbstractValidator<MailAccountApiModel>
    {
        public MailAccountApiModelCredentialsValidator(MailValidator mailValidator, IStringLocalizer<Shared.SharedResource> localizer)
        {
            RuleFor(x => x.Email).SetValidator(mailValidator).When(x => !string.IsNullOrEmpty(x.Email));
            RuleFor(x => x.Login).Must(x => !string.IsNullOrEmpty(x)).WithMessage(localizer["FieldIsRequiredMessage", localizer["Login"]]);
            // An empty login passes this length rule, so only the required rule above reports it
            // and the user gets one message instead of two.
            RuleFor(x => x.Login).Must(x => string.IsNullOrEmpty(x) || (x.Length <= 100)).WithMessage(String.Format(Resources.ValidationMessages.MaxLengthAttribute, localizer["Login"], 100));
            RuleFor(x => x.Password).Must(x => !string.IsNullOrEmpty(x)).WithMessage(localizer["FieldIsRequiredMessage", localizer["Password"]]);
        }
    }
}
