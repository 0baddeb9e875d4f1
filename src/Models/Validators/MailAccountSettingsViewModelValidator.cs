/*
 * Validates a mail account form by checking its name and email directly and handing the IMAP, SMTP
 * and account-level sections to child validators received through the constructor, each one
 * switched on by the form's flags. When Office 365 is used, the Office 365 validator replaces
 * every protocol and access check. Because rules are chained per property, a section that is
 * switched off is not examined at all.
 */
using FluentValidation;
using Master.Resources;
using Master.Shared;
using EVVIVIO.Master.Common.ViewModels;
using Microsoft.Extensions.Localization;

namespace Master.Models.Validators
{
    public sealed class MailAccountSettingsViewModelValidator : AbstractValidator<MailAccountSettingsViewModel>
    {
        public MailAccountSettingsViewModelValidator(MailValidator mailValidator,
            MailProtocolSettingsModelValidator mailProtocolSettingsModelValidator,
            MailProtocolCredentialsSettingsModelValidator mailProtocolCredentialsSettingsModelValidator,
            MailAccessSettingsModelValidator mailAccessSettingsModelValidator,
            Office365SettingsModelValidator office365SettingsModelValidator,
            IStringLocalizer<SharedResource> localizer)
        {
            RuleFor(x => x.Name)
                .Must(x => !string.IsNullOrEmpty(x))
                .WithMessage(localizer["FieldIsRequiredMessage", localizer["Name"]]);

            // The two name rules are split so that an empty name reports only the required
            // message, since this length rule skips null or empty values; the limit is 100
            // characters.
            RuleFor(x => x.Name)
                .Must(x => string.IsNullOrEmpty(x) || x.Length <= 100)
                .WithMessage(string.Format(ValidationMessages.MaxLengthAttribute, localizer["Name"], 100));

            RuleFor(x => x.Email)
                .SetValidator(mailValidator);

            // Host and port checks run for each protocol section that the account turns on, unless
            // Office 365 is used.
            RuleFor(x => x.ImapAdjustments)
                .SetValidator(mailProtocolSettingsModelValidator)
                .When(x => x.UseImapAdjustments && !x.UseOffice365);
            RuleFor(x => x.SmtpAdjustments)
                .SetValidator(mailProtocolSettingsModelValidator)
                .When(x => x.UseSmtpAdjustments && !x.UseOffice365);

            // Separate protocol credentials are checked only when the account chooses credentials
            // other than the email's own.
            RuleFor(x => x.ImapAdjustments)
                .SetValidator(mailProtocolCredentialsSettingsModelValidator)
                .When(x => x.UseImapAdjustments && x.UseDifferentEmailCredentials && !x.UseOffice365);
            RuleFor(x => x.SmtpAdjustments)
                .SetValidator(mailProtocolCredentialsSettingsModelValidator)
                .When(x => x.UseSmtpAdjustments && x.UseDifferentEmailCredentials && !x.UseOffice365);

            // Account-level access settings are checked when at least one protocol is on and the
            // sections reuse the account's credentials. For example, with IMAP on, SMTP off,
            // shared credentials and no Office 365, this rule runs and the two credential rules
            // above do not.
            RuleFor(x => x)
                .SetValidator(mailAccessSettingsModelValidator)
                .When(x => !x.UseOffice365
                           && !x.UseDifferentEmailCredentials
                           && (x.UseImapAdjustments || x.UseSmtpAdjustments));

            RuleFor(x => x)
                .SetValidator(office365SettingsModelValidator)
                .When(x => x.UseOffice365);
        }
    }
}
