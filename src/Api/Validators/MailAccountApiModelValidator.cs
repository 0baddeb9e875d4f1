/*
 * Validates a mail account model by combining field rules with injected child validators, chosen
 * by authentication type and by whether protocol entries carry credentials. Password accounts
 * check each protocol entry, then either the per-protocol credentials or the account-level
 * credentials. OAuth accounts validate ExtendedSettings instead. Messages come from the injected
 * localizer and the shared validation message resources.
 */
using FluentValidation;
using Master.Resources;
using Master.Shared;
using Microsoft.Extensions.Localization;
using EVVIVIO.Master.Contracts.Models;
using EVVIVIO.Master.Workflows.Contracts.Models.Enums;

namespace Master.Api.Validators;

public sealed class MailAccountApiModelValidator : AbstractValidator<MailAccountApiModel>
{
    public MailAccountApiModelValidator(
        MailAccountSettingsProtocolValidator mailProtocolSettingsModelValidator,
        MailProtocolApiModelCredentialsValidator mailProtocolCredentialsSettingsModelValidator,
        MailAccountApiModelCredentialsValidator mailAccessSettingsModelValidator,
        ExtendedSettingsApiModelValidator office365Validator,
        IStringLocalizer<SharedResource> localizer)
    {
        RuleFor(x => x.Name)
            .Must(x => !string.IsNullOrEmpty(x))
            .WithMessage(localizer["FieldIsRequiredMessage", localizer[nameof(MailAccountApiModel.Name)].Value]);

        // Empty names pass this rule, so a missing name reports only the required message and not
        // a length error as well.
        RuleFor(x => x.Name)
            .Must(x => string.IsNullOrEmpty(x) || x.Length <= 100)
            .WithMessage(string.Format(ValidationMessages.MaxLengthAttribute, localizer[nameof(MailAccountApiModel.Name)].Value, 100));

        // The value must be a defined enum member, and ExtendedSettings may be set only when
        // authentication is OAuth.
        RuleFor(x => x.AuthenticationType)
            .Must((x, authenticationType) => Enum.IsDefined(authenticationType) && (x.ExtendedSettings == null || authenticationType == MailAuthenticationTypes.OAuth))
            .WithMessage(localizer["FieldHasInvalidValue", localizer["AuthenticationType"].Value]);

        // Because && binds tighter than ||, an empty Protocols list always passes. Otherwise each
        // Protocol value may appear once and authentication must be Password, so two IMAP entries
        // fail.
        RuleFor(x => x)
            .Must(x => x.Protocols.Count == 0 || x.Protocols.GroupBy(p => p.Protocol).All(p => p.Count() == 1) && x.AuthenticationType == MailAuthenticationTypes.Password)
            .WithMessage(localizer["FieldHasInvalidValue", localizer[nameof(MailAccountApiModel.Protocols)].Value]);

        RuleForEach(x => x.Protocols)
            .SetValidator(mailProtocolSettingsModelValidator)
            .When(x => x.AuthenticationType == MailAuthenticationTypes.Password);

        // If any one entry has a login, email or password, every entry is checked by the
        // per-protocol credentials validator.
        RuleForEach(x => x.Protocols)
            .SetValidator(mailProtocolCredentialsSettingsModelValidator)
            .When(x => x.AuthenticationType == MailAuthenticationTypes.Password && x.Protocols.Any(p => !string.IsNullOrEmpty(p.Login) || !string.IsNullOrEmpty(p.Email) || !string.IsNullOrEmpty(p.Password)));

        // This is the counterpart of the rule above: protocols exist and none carry credentials,
        // so the whole model goes to the account-level credentials validator.
        RuleFor(x => x)
            .SetValidator(mailAccessSettingsModelValidator)
            .When(x => x.AuthenticationType == MailAuthenticationTypes.Password && x.Protocols.Count > 0 && x.Protocols.All(p => string.IsNullOrEmpty(p.Login) && string.IsNullOrEmpty(p.Email) && string.IsNullOrEmpty(p.Password)));

        RuleFor(x => x.ExtendedSettings)
            .SetValidator(office365Validator)
            .When(x => x.ExtendedSettings != null && x.AuthenticationType == MailAuthenticationTypes.OAuth);
    }
}
