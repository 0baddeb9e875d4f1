/*
 * Checks the Active Directory settings form, and every rule applies only when its feature is
 * switched on. With LDAP enabled, the controller, port and domain must be non-empty. The binding
 * id, binding secret and Kerberos keytab path are required only when nothing of that setting type
 * is stored yet, which HasSavedValueAsync checks against the database. Because those conditions
 * await a query, the validator has to be run through FluentValidation's async API.
 */
using FluentValidation;
using Master.Shared;
using Microsoft.Extensions.Localization;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.ViewModels;

namespace Master.Models.Validators;

/// <summary>
/// Fluent validation rules for <see cref="ActiveDirectorySettingsViewModel"/>.
/// </summary>
public class ActiveDirectorySettingsViewModelValidator : AbstractValidator<ActiveDirectorySettingsViewModel>
{
    /// <summary>
    /// Used only by HasSavedValueAsync to look up stored settings.
    /// </summary>
    readonly IMasterDatabaseFactory _databaseFactory;

    /// <summary>
    /// Creates a new instance of <see cref="ActiveDirectorySettingsViewModelValidator"/>.
    /// </summary>
    /// <param name="databaseFactory">Database factory.</param>
    /// <param name="localizer">App localizer.</param>
    public ActiveDirectorySettingsViewModelValidator(
        IMasterDatabaseFactory databaseFactory,
        IStringLocalizer<SharedResource> localizer)
    {
        _databaseFactory = databaseFactory;

        RuleFor(x => x.LdapController)
            .Must(x => !string.IsNullOrEmpty(x))
            .When(x => x.LdapEnabled)
            .WithMessage(_ => localizer["FieldRequiredErrorMessage", localizer["LdapController"]]);

        RuleFor(x => x.LdapPort)
            .Must(x => !string.IsNullOrEmpty(x))
            .When(x => x.LdapEnabled)
            .WithMessage(_ => localizer["FieldRequiredErrorMessage", localizer["LdapPort"]]);

        // A blank binding id passes when a binding id setting already exists, so an edit can leave
        // it empty and keep the stored one; with none stored and LDAP on, a blank fails.
        RuleFor(x => x.LdapBindingId)
            .Must(x => !string.IsNullOrEmpty(x))
            .WhenAsync(async (x, c) => x.LdapEnabled && !await HasSavedValueAsync(SettingType.ActiveDirectoryBindingId))
            .WithMessage(_ => localizer["FieldRequiredErrorMessage", localizer["LdapBindingId"]]);

        // The secret follows the same rule as the binding id, so a stored secret need not be typed
        // again.
        RuleFor(x => x.LdapBindingSecret)
            .Must(x => !string.IsNullOrEmpty(x))
            .WhenAsync(async (x, c) => x.LdapEnabled && !await HasSavedValueAsync(SettingType.ActiveDirectoryBindingSecret))
            .WithMessage(_ => localizer["FieldRequiredErrorMessage", localizer["LdapBindingSecret"]]);

        RuleFor(x => x.LdapDomain)
            .Must(x => !string.IsNullOrEmpty(x))
            .When(x => x.LdapEnabled)
            .WithMessage(_ => localizer["FieldRequiredErrorMessage", localizer["LdapDomain"]]);

        // This is gated on KerberosEnabled, not LdapEnabled.
        RuleFor(x => x.KerberosKeytabPath)
            .Must(x => !string.IsNullOrEmpty(x))
            .WhenAsync(async (x, c) => x.KerberosEnabled && !await HasSavedValueAsync(SettingType.ActiveDirectoryKerberosKeyTabPath))
            .WithMessage(_ => localizer["FieldRequiredErrorMessage", localizer["KerberosKeytabPath"]]);
    }

    /// <summary>
    /// Returns true when any Setting row of the given type exists, whatever its stored value.
    /// </summary>
    async Task<bool> HasSavedValueAsync(SettingType settingType)
    {
        var has = await _databaseFactory.HasAnyAsync<Setting>(s => s.SettingType == settingType);

        return has;
    }
}
