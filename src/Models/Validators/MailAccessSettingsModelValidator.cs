/*
 * Validates mail access settings: the email format when one is given, a required login of at most
 * 100 characters, and a password that may stay empty only when editing a saved record. For a
 * non-zero Id, the password check loads the stored MailAccountSettings through the database
 * factory. A stored password then counts as present if the login or email still matches.
 */
using FluentValidation;
using EVVIVIO.Master.Common.Comparers;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.ViewModels;
using Master.Resources;
using Master.Shared;
using Microsoft.Extensions.Localization;

namespace Master.Models.Validators;

public sealed class MailAccessSettingsModelValidator : AbstractValidator<MailAccessSettingsModel>
{
    private readonly IMasterDatabaseFactory _databaseFactory;

    public MailAccessSettingsModelValidator(MailValidator mailValidator, IMasterDatabaseFactory databaseFactory, IStringLocalizer<SharedResource> localizer)
    {
        _databaseFactory = databaseFactory;


        RuleFor(x => x.Email)
            .SetValidator(mailValidator)
            .When(x => !string.IsNullOrEmpty(x.Email));

        RuleFor(x => x.Login)
            .Must(x => !string.IsNullOrEmpty(x))
            .WithMessage(localizer["FieldIsRequiredMessage", localizer["Login"]]);

        // Empty values pass here, so an empty login raises only the required message from the rule
        // above.
        RuleFor(x => x.Login)
            .Must(x => string.IsNullOrEmpty(x) || x.Length <= 100)
            .WithMessage(string.Format(ValidationMessages.MaxLengthAttribute, localizer["Login"], 100));

        RuleFor(x => x.Password)
            .Must(x => !string.IsNullOrEmpty(x))
            .WhenAsync(async (x, c, t) =>
            {
                // The Must rule runs only when this returns true, which happens only for an empty
                // password, so reaching it always fails. For example, Id 0 with no password
                // reports the required message.
                var badCondition = string.IsNullOrEmpty(x.Password);

                if (badCondition && x.Id != 0)
                    badCondition = !await CheckPasswordExistsAsync(x.Id, x.Login, x.Email);

                return badCondition;
            })
            .WithMessage(localizer["FieldIsRequiredMessage", localizer["Password"]]);
    }

    private async Task<bool> CheckPasswordExistsAsync(long id, string login, string email)
    {
        var settings = await _databaseFactory.GetByIdAsync<MailAccountSettings>(id);

        // A missing row, or a row without a password, counts as no existing password.
        if (settings is not null && !string.IsNullOrEmpty(settings.Password))
        {
            var comparer = new NullableStringComparer();
            return comparer.Equals(settings.Login, login) || comparer.Equals(settings.Email, email);
        }
        return false;
    }
}
