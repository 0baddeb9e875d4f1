/*
 * Validates a list of named extended settings. It requires the list to be non-empty and its names
 * to be unique, then looks up specific entries by name to check that three of them parse as GUIDs,
 * that the secret is present and that the email is present and accepted by the shared
 * MailValidator. All error messages are built from the localizer once, when the validator is
 * constructed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FluentValidation;
using Master.Models.Validators;
using Microsoft.Extensions.Localization;
using EVVIVIO.Master.Contracts.Models;

namespace Master.Api.Validators;

public sealed class ExtendedSettingsApiModelValidator : AbstractValidator<ExtendedSettingsApiModel>
{
    public ExtendedSettingsApiModelValidator(MailValidator mailValidator, IStringLocalizer<Shared.SharedResource> localizer)
    {
        RuleFor(x => x.Settings).Must(x => x is { Count: > 0 })
            .WithMessage(localizer["FieldIsRequiredMessage", localizer["ExtendedSettings"]]);

        RuleFor(x => x.Settings).Must(HasUniqueSettingNames)
            .When(x => x.Settings != null)
            .WithMessage(localizer["FieldHasInvalidValue", localizer["ExtendedSettings"]]);

        // A missing setting yields null, and Guid.TryParse rejects null, so an absent entry fails
        // the same way a malformed one does.
        RuleFor(x => GetSettingValue(x, "TenantId")).Must(x => Guid.TryParse(x, out _))
            .WithMessage(localizer["IncorrectFieldGuid", localizer["Office365TenantId"]]);

        RuleFor(x => GetSettingValue(x, "ClientId")).Must(x => Guid.TryParse(x, out _))
            .WithMessage(localizer["IncorrectFieldGuid", localizer["Office365ClientId"]]);

        RuleFor(x => GetSettingValue(x, "ClientSecret")).Must(x => !string.IsNullOrEmpty(x))
            .WithMessage(localizer["FieldIsRequiredMessage", localizer["ClientSecret"]]);

        RuleFor(x => GetSettingValue(x, "UserObjectId")).Must(x => Guid.TryParse(x, out _))
            .WithMessage(localizer["IncorrectFieldGuid", localizer["Office365UserObjectId"]]);

        // The email entry goes through two rules: the MailValidator checks its format, and the
        // next rule reports it separately when it is missing or empty.
        RuleFor(x => GetSettingValue(x, "Email")).SetValidator(mailValidator);

        RuleFor(x => GetSettingValue(x, "Email")).Must(x => !string.IsNullOrEmpty(x))
            .WithMessage(localizer["FieldIsRequiredMessage", localizer["Email"]]);
    }

    /// <summary>
    /// Entries with null or empty names are left out before counting, so several unnamed entries
    /// never count as duplicates. Names are compared ordinally, so "Email" and "email" are both
    /// allowed. For example, the names ["A", "A", ""] reduce to ["A", "A"], which has 1 distinct
    /// name against a count of 2, so the check fails.
    /// </summary>
    private static bool HasUniqueSettingNames(List<ExtendedSettingModel> settings)
    {
        if (settings == null)
            return false;

        var names = settings
            .Where(x => !string.IsNullOrEmpty(x.Name))
            .Select(x => x.Name)
            .ToList();

        return names.Count == names.Distinct(StringComparer.Ordinal).Count();
    }

    /// <summary>
    /// Returns the Value of the first entry whose name matches exactly, including case. Returns
    /// null when the list is null or no entry matches.
    /// </summary>
    private static string GetSettingValue(ExtendedSettingsApiModel model, string settingName)
    {
        return model.Settings?.FirstOrDefault(x => x.Name == settingName)?.Value;
    }
}
