/*
 * Built empty for binding the posted form, or from the saved settings dictionary, where each field
 * reads one SettingType through GetValue.
 */
using EVVIVIO.Master.Common.Models;
using EVVIVIO.Master.Common.Models.Enums;

namespace EVVIVIO.Master.Common.ViewModels;

/// <summary>
/// The directory settings form: LDAP connection and binding, and the Kerberos keytab. The binding
/// secret is never sent back to the page; a blank one keeps the saved secret.
/// </summary>
public class ActiveDirectorySettingsViewModel
{
    public ActiveDirectorySettingsViewModel()
    {
    }

    /// <summary>
    /// Throws on a null dictionary; missing entries leave fields null or false rather than failing.
    /// </summary>
    public ActiveDirectorySettingsViewModel(Dictionary<SettingType, SettingValueModel> settings)
    {
        ArgumentNullException.ThrowIfNull(settings);

        // Only the text "true" in any letter case, with surrounding spaces allowed, gives true; a
        // missing, null or unreadable value such as "yes" gives false. Kerberos below follows the
        // same rule.
        LdapEnabled = bool.TryParse(GetValue(settings, SettingType.ActiveDirectoryEnabled), out var ldapEnabled) && ldapEnabled;
        LdapController = GetValue(settings, SettingType.ActiveDirectoryController);
        // The port stays text and is not checked as a number here.
        LdapPort = GetValue(settings, SettingType.ActiveDirectoryPort);
        LdapDomain = GetValue(settings, SettingType.ActiveDirectoryDomain);
        // The binding secret is not read in this constructor, so LdapBindingSecret stays null.
        LdapBindingId = GetValue(settings, SettingType.ActiveDirectoryBindingId);
        KerberosEnabled = bool.TryParse(GetValue(settings, SettingType.ActiveDirectoryKerberosEnabled), out var kerberosEnabled) && kerberosEnabled;
        KerberosKeytabPath = GetValue(settings, SettingType.ActiveDirectoryKerberosKeyTabPath);
    }

    public bool LdapEnabled { get; set; }

    public string LdapController { get; set; }

    public string LdapPort { get; set; }

    public string LdapDomain { get; set; }

    public string LdapBindingId { get; set; }

    public string LdapBindingSecret { get; set; }

    public bool KerberosEnabled { get; set; }

    public string KerberosKeytabPath { get; set; }

    /// <summary>
    /// Returns null both when the type has no entry and when the entry itself is null.
    /// </summary>
    private static string GetValue(Dictionary<SettingType, SettingValueModel> settings, SettingType type)
        => settings.TryGetValue(type, out var setting) ? setting?.Value : null;
}
