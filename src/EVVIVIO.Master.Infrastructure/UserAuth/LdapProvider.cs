using System.DirectoryServices.Protocols;
using System.Net;
using System.Text;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Models.Enums;
using Microsoft.Extensions.Caching.Memory;

namespace EVVIVIO.Master.Infrastructure.UserAuth;

/// <summary>
/// Looks users and groups up in the LDAP directory of the directory settings: binds with the
/// binding account and searches below the domain's naming context. The settings are cached until
/// <see cref="InvalidateCache"/>.
/// </summary>
public class LdapProvider : IAdProvider
{
    private const string SettingsCacheKey = "LdapProvider.Settings";
    private readonly IActiveDirectorySettingsService _settingsService;
    private readonly IMemoryCache _cache;

    public LdapProvider(IActiveDirectorySettingsService settingsService, IMemoryCache cache)
    {
        _settingsService = settingsService;
        _cache = cache;
    }

    public async Task<bool> IsEnabledAsync()
    {
        var settings = await GetSettingsAsync();
        return bool.TryParse(settings.GetValueOrDefault(SettingType.ActiveDirectoryEnabled), out var enabled) && enabled
               && !string.IsNullOrWhiteSpace(settings.GetValueOrDefault(SettingType.ActiveDirectoryController));
    }

    public void InvalidateCache() => _cache.Remove(SettingsCacheKey);

    /// <summary>
    /// Directory users (AD users of category person, or inetOrgPerson entries) whose name contains the query (all when null),
    /// keyed by their security identifier (objectSid, else entryUUID, else DN), valued by login name.
    /// </summary>
    public async Task<Dictionary<string, string>> GetActiveDirectoryUsersAsync(string? query = null)
    {
        var match = string.IsNullOrEmpty(query) ? "" : $"(|(cn=*{Escape(query)}*)(uid=*{Escape(query)}*)(sAMAccountName=*{Escape(query)}*)(displayName=*{Escape(query)}*))";
        var users = new Dictionary<string, string>();
        foreach (SearchResultEntry entry in await SearchAsync($"(&(|(&(objectCategory=person)(objectClass=user))(objectClass=inetOrgPerson)){match})",
                     "objectSid", "entryUUID", "sAMAccountName", "uid", "cn"))
        {
            var sid = entry.Attributes["objectSid"]?.GetValues(typeof(byte[])).OfType<byte[]>().FirstOrDefault();
            var key = sid != null ? FormatSid(sid) : Value(entry, "entryUUID") ?? entry.DistinguishedName;
            users[key] = Value(entry, "sAMAccountName") ?? Value(entry, "uid") ?? Value(entry, "cn") ?? entry.DistinguishedName;
        }
        return users;
    }

    /// <summary>
    /// Common names of the directory groups whose name contains the filter (all when null), sorted.
    /// </summary>
    public async Task<List<string>> GetAdGroupsAsync(string? filter)
    {
        var match = string.IsNullOrEmpty(filter) ? "" : $"(cn=*{Escape(filter)}*)";
        var entries = await SearchAsync($"(&(|(objectClass=group)(objectClass=groupOfNames)(objectClass=groupOfUniqueNames)(objectClass=posixGroup)){match})", "cn");
        return entries.Cast<SearchResultEntry>().Select(e => Value(e, "cn")).OfType<string>().Distinct().Order().ToList();
    }

    /// <summary>
    /// Login names of the members of the directory group with the given common name: memberUid
    /// values as they are, member and uniqueMember entries read for their login name.
    /// </summary>
    public async Task<List<string>> GetGroupMemberLoginsAsync(string group)
    {
        var logins = new List<string>();
        var groups = await SearchAsync($"(&(|(objectClass=group)(objectClass=groupOfNames)(objectClass=groupOfUniqueNames)(objectClass=posixGroup))(cn={Escape(group)}))",
            "member", "uniqueMember", "memberUid");
        foreach (SearchResultEntry entry in groups)
        {
            logins.AddRange(Values(entry, "memberUid"));
            foreach (var dn in Values(entry, "member").Concat(Values(entry, "uniqueMember")))
            {
                var member = (await SearchAsync("(objectClass=*)", dn, SearchScope.Base, "sAMAccountName", "uid", "cn")).Cast<SearchResultEntry>().FirstOrDefault();
                var login = member == null ? null : Value(member, "sAMAccountName") ?? Value(member, "uid") ?? Value(member, "cn");
                if (login != null) logins.Add(login);
            }
        }
        return logins.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
    }

    /// <summary>
    /// Whether the directory user with the login name (sAMAccountName, uid or cn) binds with the
    /// password; false when there is no such user or the directory refuses the credentials.
    /// </summary>
    public async Task<bool> CheckCredentialsAsync(string login, string password)
    {
        if (string.IsNullOrEmpty(password)) return false;
        var entry = (await SearchAsync($"(|(sAMAccountName={Escape(login)})(uid={Escape(login)})(cn={Escape(login)}))", "cn")).Cast<SearchResultEntry>().FirstOrDefault();
        if (entry == null) return false;
        using var connection = await ConnectAsync(new NetworkCredential(entry.DistinguishedName, password));
        try
        {
            connection.Bind();
            return true;
        }
        catch (LdapException e) when (e.ErrorCode == 49)
        {
            return false;
        }
    }

    private async Task<Dictionary<SettingType, string?>> GetSettingsAsync()
    {
        if (_cache.TryGetValue(SettingsCacheKey, out Dictionary<SettingType, string?>? cached) && cached != null)
            return cached;
        var settings = (await _settingsService.GetSettingsDictAsync()).ToDictionary(s => s.Key, s => s.Value?.Value);
        _cache.Set(SettingsCacheKey, settings);
        return settings;
    }

    private async Task<SearchResultEntryCollection> SearchAsync(string filter, params string[] attributes) =>
        await SearchAsync(filter, null, SearchScope.Subtree, attributes);

    private async Task<SearchResultEntryCollection> SearchAsync(string filter, string? baseDn, SearchScope scope, params string[] attributes)
    {
        var settings = await GetSettingsAsync();
        using var connection = await ConnectAsync(new NetworkCredential(settings.GetValueOrDefault(SettingType.ActiveDirectoryBindingId),
            settings.GetValueOrDefault(SettingType.ActiveDirectoryBindingSecret)));
        connection.Bind();
        var request = new SearchRequest(baseDn ?? BaseDn(settings.GetValueOrDefault(SettingType.ActiveDirectoryDomain)), filter, scope, attributes);
        return ((SearchResponse)connection.SendRequest(request)).Entries;
    }

    private async Task<LdapConnection> ConnectAsync(NetworkCredential credential)
    {
        var settings = await GetSettingsAsync();
        var port = int.TryParse(settings.GetValueOrDefault(SettingType.ActiveDirectoryPort), out var p) ? p : 389;
        var connection = new LdapConnection(new LdapDirectoryIdentifier(settings.GetValueOrDefault(SettingType.ActiveDirectoryController), port));
        connection.SessionOptions.ProtocolVersion = 3;
        connection.AuthType = AuthType.Basic;
        connection.Credential = credential;
        return connection;
    }

    /// <summary>
    /// "example.org" becomes "DC=example,DC=org"; a value that is already a DN stays as it is.
    /// </summary>
    private static string BaseDn(string? domain) =>
        string.IsNullOrEmpty(domain) || domain.Contains('=') ? domain ?? "" : string.Join(",", domain.Split('.').Select(part => "DC=" + part));

    private static string? Value(SearchResultEntry entry, string attribute) => Values(entry, attribute).FirstOrDefault();

    private static IEnumerable<string> Values(SearchResultEntry entry, string attribute) =>
        entry.Attributes[attribute]?.GetValues(typeof(string)).OfType<string>() ?? [];

    /// <summary>
    /// Escapes a value for an LDAP search filter (RFC 4515).
    /// </summary>
    private static string Escape(string value) =>
        value.Replace("\\", "\\5c").Replace("*", "\\2a").Replace("(", "\\28").Replace(")", "\\29").Replace("\0", "\\00");

    /// <summary>
    /// The text form (S-1-5-21-...) of a binary security identifier.
    /// </summary>
    private static string FormatSid(byte[] sid)
    {
        var authority = 0L;
        for (var i = 2; i < 8; i++) authority = (authority << 8) | sid[i];
        var text = new StringBuilder($"S-{sid[0]}-{authority}");
        for (var i = 0; i < sid[1]; i++) text.Append('-').Append(BitConverter.ToUInt32(sid, 8 + 4 * i));
        return text.ToString();
    }
}
