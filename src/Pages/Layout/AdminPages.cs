/*
 * Holds the fixed, ordered list of admin pages as resource-key and URL pairs, plus an array of
 * just their URLs. The sidebar builds its menu from Items in this order, so reordering entries
 * here reorders the menu.
 */
namespace Master.Pages.Layout;

internal static class AdminPages
{
    public static readonly AdminPage[] Items =
    [
        new(ResourceKey: "Users_link", Url: "/Admin"),
        new(ResourceKey: "UserGroups_link", Url: "/UserGroups"),
        new(ResourceKey: "Agents_link", Url: "/Agents"),
        new(ResourceKey: "AgentGroups_link", Url: "/AgentGroups"),
        new(ResourceKey: "Hosts_link", Url: "/Hosts"),
        new(ResourceKey: "Roles_link", Url: "/Roles"),
        new(ResourceKey: "Groups_link", Url: "/AccessGroups"),
        new(ResourceKey: "WarehouseSettings_link", Url: "/WarehouseSettings"),
        new(ResourceKey: "Master_license_link", Url: "/MasterLicense"),
        new(ResourceKey: "Settings_link", Url: "/Settings"),
        new(ResourceKey: "MailAccounts", Url: "/MailAccounts"),
        new(ResourceKey: "ActiveDirectorySettings_link", Url: "/ActiveDirectorySettings"),
        new(ResourceKey: "Logs_Link", Url: "/WorkItemLogCleaner"),
    ];

    /// <summary>
    /// Static initializers run in textual order, so Items is already filled here and Urls keeps its
    /// order.
    /// </summary>
    public static readonly string[] Urls = [.. Items.Select(i => i.Url)];

    /// <summary>
    /// Value-equality record pairing a localization key with its route.
    /// </summary>
    public sealed record AdminPage(string ResourceKey, string Url)
    {

    }
}
