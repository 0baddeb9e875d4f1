/*
 * Validates mail protocol credentials, with requirements that depend on the protocol and on
 * anonymous authentication. The email format is checked whenever an email is present, and an email
 * is required for SMTP or for anonymous access. A login is required unless access is anonymous,
 * and it is capped at 100 characters. An empty password is accepted for anonymous access. It is
 * also accepted for a saved record whose stored MailAccountSettingsProtocol row has a password and
 * still matches the submitted login or email.
 */
using FluentValidation;
using EVVIVIO.Master.Common.Comparers;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.ViewModels;
using Master.Resources;
using Master.Shared;
using Microsoft.Extensions.Localization;

namespace Master.Models.Validators;

public sealed class MailProtocolCredentialsSettingsModelValidator : AbstractValidator<MailProtocolSettingsModel>
{
    private readonly IMasterDatabaseFactory _databaseFactory;

    public MailProtocolCredentialsSettingsModelValidator(MailValidator mailValidator, IMasterDatabaseFactory databaseFactory, IStringLocalizer<SharedResource> localizer)
    {
        _databaseFactory = databaseFactory;

        RuleFor(x => x.Email)
            .SetValidator(mailValidator)
            .When(x => !string.IsNullOrEmpty(x.Email));

        RuleFor(x => x.Email)
            .Must(x => !string.IsNullOrEmpty(x))
            .When(x => x.Protocol == MailProtocols.Smtp || x.AnonymousAuthentication)
            .WithMessage(localizer["FieldIsRequiredMessage", localizer["Email"]]);

        RuleFor(x => x.Login)
            .Must(x => !string.IsNullOrEmpty(x))
            .When(x => !x.AnonymousAuthentication)
            .WithMessage(localizer["FieldIsRequiredMessage", localizer["Login"]]);

        RuleFor(x => x.Login)
            .Must(x => string.IsNullOrEmpty(x) || x.Length <= 100)
            .WithMessage(string.Format(ValidationMessages.MaxLengthAttribute, localizer["Login"], 100));

        RuleFor(x => x.Password)
            .Must(x => !string.IsNullOrEmpty(x))
            .WhenAsync(async (x, c, t) =>
            {
                // This is true only for an empty password on non-anonymous access, and the Must
                // rule then fails. For example, a new SMTP record with a login but no password is
                // rejected.
                var badCondition = string.IsNullOrEmpty(x.Password) && !x.AnonymousAuthentication;

                if (badCondition && x.Id != 0)
                    badCondition = !await CheckPasswordExistsAsync(x.Id, x.Login, x.Email);

                return badCondition;
            })
            .WithMessage(localizer["FieldIsRequiredMessage", localizer["Password"]]);
    }

    private async Task<bool> CheckPasswordExistsAsync(long id, string login, string email)
    {
        var settings = await _databaseFactory.GetByIdAsync<MailAccountSettingsProtocol>(id);

        // A missing row, or a row with no stored password, counts as no password.
        return settings is not null && !string.IsNullOrEmpty(settings.Password) && (new NullableStringComparer().Equals(settings.Login, login) || new NullableStringComparer().Equals(settings.Email, email));
    }
}
