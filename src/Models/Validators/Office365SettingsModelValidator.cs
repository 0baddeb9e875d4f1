/*
 * Validates the Office 365 part of mail account settings: tenant, client and user object IDs must
 * parse as GUIDs, and the email must pass MailValidator and be non-empty. A client secret is
 * required unless the saved record already holds one, which CheckPasswordExistsAsync looks up by
 * id through the database factory.
 */
using FluentValidation;
using Microsoft.Extensions.Localization;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.ViewModels;
using Master.Shared;

namespace Master.Models.Validators;

public sealed class Office365SettingsModelValidator : AbstractValidator<MailAccountSettingsViewModel>
{
    private readonly IMasterDatabaseFactory _databaseFactory;

    public Office365SettingsModelValidator(
        MailValidator mailValidator,
        IMasterDatabaseFactory databaseFactory,
        IStringLocalizer<SharedResource> localizer)
    {
        _databaseFactory = databaseFactory;

        RuleFor(x => x.Office365Settings.TenantId)
            .Must(x => Guid.TryParse(x, out _))
            .WithMessage(_ => localizer["IncorrectGuid"]);

        RuleFor(x => x.Office365Settings.ClientId)
            .Must(x => Guid.TryParse(x, out _))
            .WithMessage(_ => localizer["IncorrectGuid"]);

        RuleFor(x => x.Office365Settings.ClientSecret)
            .Must(x => !string.IsNullOrEmpty(x))
            .WhenAsync(async (x, _, _) => x.Id == 0 || !await CheckPasswordExistsAsync(x.Id), ApplyConditionTo.AllValidators)
            .WithMessage(localizer["FieldIsRequiredMessage", localizer["ClientSecret"]]);

        RuleFor(x => x.Office365Settings.UserObjectId)
            .Must(x => Guid.TryParse(x, out _))
            .WithMessage(_ => localizer["IncorrectGuid"]);

        RuleFor(x => x.Office365Settings.Email)
            .SetValidator(mailValidator);

        RuleFor(x => x.Office365Settings.Email)
            .Must(x => !string.IsNullOrEmpty(x))
            .WithMessage(localizer["FieldIsRequiredMessage", localizer["Email"]]);
    }

    private async Task<bool> CheckPasswordExistsAsync(long id)
    {
        MailAccountSettings? settings = await _databaseFactory.GetByIdAsync<MailAccountSettings>(id);

        // Returns false when the record is missing or either settings level is null, because a
        // null count is not greater than zero.
        return settings is not null && settings.ExtendedSettings?.Settings?.Count(s => s.Name == "ClientSecret") > 0;
    }
}
