/*
 * Keeps the directory settings as one row per SettingType, limited to the DirectorySettings list.
 * Every read loads all those rows in one query through ReadAsync. GetSettingsDictAsync returns an
 * entry for every listed type, null when no row exists, with the binding secret decrypted through
 * SecretCipher. A decryption failure is reported on the model rather than thrown. UpdateAsync
 * compares incoming values with that decrypted view and writes only the differing ones in a single
 * transaction, encrypting the secret again. It returns a text describing the changes.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.BusinessLogic.Exceptions;
using EVVIVIO.Master.Common.Constants;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.ViewModels;
using Microsoft.EntityFrameworkCore;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// The directory (LDAP) settings, one row of the settings table each; the binding secret is stored
/// encrypted.
/// </summary>
public class ActiveDirectorySettingsService(IMasterDatabaseFactory databaseFactory, SecretCipher cipher) : IActiveDirectorySettingsService
{
    /// <summary>
    /// ReadAsync filters on this list, and GetSettingsDictAsync returns exactly one entry per
    /// element. UpdateAsync indexes that result by these types, so every key it writes must appear
    /// here.
    /// </summary>
    private static readonly SettingType[] DirectorySettings =
    [
        SettingType.ActiveDirectoryEnabled, SettingType.ActiveDirectoryController, SettingType.ActiveDirectoryPort,
        SettingType.ActiveDirectoryDomain, SettingType.ActiveDirectoryBindingId, SettingType.ActiveDirectoryBindingSecret,
        SettingType.ActiveDirectoryKerberosEnabled, SettingType.ActiveDirectoryKerberosKeyTabPath,
    ];

    public async Task<bool> IsADEnabled()
    {
        var settings = await ReadAsync();
        // Both conditions must hold. For example, a flag of "True" with a blank controller still
        // gives false.
        return IsOn(settings, SettingType.ActiveDirectoryEnabled)
               && !string.IsNullOrWhiteSpace(settings.GetValueOrDefault(SettingType.ActiveDirectoryController));
    }

    public async Task<bool> IsKerberosEnabled() => IsOn(await ReadAsync(), SettingType.ActiveDirectoryKerberosEnabled);

    public async Task<Dictionary<SettingType, SettingValueModel>> GetSettingsDictAsync()
    {
        var stored = await ReadAsync();
        var result = new Dictionary<SettingType, SettingValueModel>();
        foreach (var type in DirectorySettings)
        {
            var value = stored.GetValueOrDefault(type);
            var model = new SettingValueModel { Value = value };
            // Only the binding secret is stored encrypted; a null or empty secret is passed
            // through without decrypting.
            if (type == SettingType.ActiveDirectoryBindingSecret && !string.IsNullOrEmpty(value))
            {
                try
                {
                    model.Value = cipher.Decrypt(value);
                }
                catch (Exception e) when (e is FormatException or System.Security.Cryptography.CryptographicException)
                {
                    // The failure is kept on the model. UpdateAsync reads DecryptionException to
                    // force a rewrite of the secret.
                    model.Value = null;
                    model.DecryptionException = new DecryptionException($"The setting {type} could not be decrypted: {e.Message}");
                }
            }

            result[type] = model;
        }

        return result;
    }

    /// <summary>
    /// A blank binding secret keeps the stored one. The description names the changed settings
    /// (never their secret values).
    /// </summary>
    public async Task<string> UpdateAsync(ActiveDirectorySettingsViewModel settings)
    {
        // Booleans are stored through ToString as "True" or "False", which IsOn reads back with
        // bool.TryParse.
        var values = new Dictionary<SettingType, string?>
        {
            [SettingType.ActiveDirectoryEnabled] = settings.LdapEnabled.ToString(),
            [SettingType.ActiveDirectoryController] = settings.LdapController,
            [SettingType.ActiveDirectoryPort] = settings.LdapPort,
            [SettingType.ActiveDirectoryDomain] = settings.LdapDomain,
            [SettingType.ActiveDirectoryBindingId] = settings.LdapBindingId,
            [SettingType.ActiveDirectoryKerberosEnabled] = settings.KerberosEnabled.ToString(),
            [SettingType.ActiveDirectoryKerberosKeyTabPath] = settings.KerberosKeytabPath,
        };
        // A blank secret is left out of the dictionary, so the loop below never touches the stored
        // secret.
        if (!string.IsNullOrEmpty(settings.LdapBindingSecret))
        {
            values[SettingType.ActiveDirectoryBindingSecret] = settings.LdapBindingSecret;
        }

        var current = await GetSettingsDictAsync();
        var changed = new List<string>();
        await databaseFactory.RunInTransactionAsync(async db =>
        {
            foreach (var (type, value) in values)
            {
                // Values are compared as plain text against the decrypted view. A secret that
                // could not be decrypted is always rewritten, even when the incoming text would
                // compare equal.
                if (current[type].Value == value && current[type].DecryptionException == null)
                {
                    continue;
                }

                // The secret is encrypted again before storing; the other settings are stored as
                // given, including null.
                var stored = type == SettingType.ActiveDirectoryBindingSecret && value != null ? cipher.Encrypt(value) : value;
                var setting = await db.FindAsync<Setting>(s => s.SettingType == type);
                if (setting == null)
                {
                    db.Insert(new Setting { SettingType = type, Value = stored });
                }
                else
                {
                    setting.Value = stored;
                    db.Update(setting);
                }

                // The secret's entry never includes its value; the other entries name the new
                // value. Names come from Settings.SettingsNames under the enum's name.
                changed.Add(type == SettingType.ActiveDirectoryBindingSecret
                    ? $"\"{Settings.SettingsNames[type.ToString()]}\" changed"
                    : $"\"{Settings.SettingsNames[type.ToString()]}\" changed to {value}");
            }

            await db.CommitAsync();
        });
        // Two changes give, for example, a port entry followed by "; " and a secret entry. Nothing
        // changed gives an empty string.
        return string.Join("; ", changed);
    }

    /// <summary>
    /// ToDictionaryAsync needs one row per SettingType; duplicate rows make it throw.
    /// </summary>
    private Task<Dictionary<SettingType, string?>> ReadAsync() =>
        databaseFactory.QueryAsync<Setting, Dictionary<SettingType, string?>>(q => q
            .Where(s => DirectorySettings.Contains(s.SettingType))
            .ToDictionaryAsync(s => s.SettingType, s => s.Value));

    /// <summary>
    /// A missing row, a null value or unparsable text all count as off.
    /// </summary>
    private static bool IsOn(Dictionary<SettingType, string?> settings, SettingType type) =>
        bool.TryParse(settings.GetValueOrDefault(type), out var on) && on;
}
