/*
 * Checks one mail protocol section: a host of at most 50 characters and a port from 1 to 65534.
 * The port error is worded for IMAP or for SMTP depending on the section's Protocol.
 */
using FluentValidation;
using Master.Resources;
using Master.Shared;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.ViewModels;
using Microsoft.Extensions.Localization;

namespace Master.Models.Validators
{
    public sealed class MailProtocolSettingsModelValidator : AbstractValidator<MailProtocolSettingsModel>
    {
        public MailProtocolSettingsModelValidator(IStringLocalizer<SharedResource> localizer)
        {
            RuleFor(x => x.Host)
                .Must(x => !string.IsNullOrEmpty(x))
                .WithMessage(localizer["FieldIsRequiredMessage", localizer["Host"]]);

            // Empty hosts are skipped here so that only the required message appears for them.
            RuleFor(x => x.Host)
                .Must(x => string.IsNullOrEmpty(x) || x.Length <= 50)
                .WithMessage(string.Format(ValidationMessages.MaxLengthAttribute, localizer["Host"], 50));

            // A null port fails because HasValue is checked first. Any protocol other than Imap
            // gets the SMTP message.
            RuleFor(x => x.Port)
                .Must(x => x.HasValue && x > 0 && x < 65535)
                .WithMessage(x => x.Protocol == MailProtocols.Imap
                    ? localizer["IncorrectImapParametersErrorMessage"]
                    : localizer["IncorrectSmtpParametersErrorMessage"]);
        }
    }
}
