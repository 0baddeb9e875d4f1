/*
 * Reads every stored directory login once, then walks each group flagged as a directory group and,
 * in its own transaction, replaces the group's user links with the local users found among the
 * LDAP provider's member logins for that group name. The login-to-user map is built before the
 * loop and shared by all groups. Directory members with no local login are ignored.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Infrastructure.UserAuth;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// Makes the members of each directory user group those local users whose directory login
/// ("Active Directory" login, display name = directory login name) is a member of the directory
/// group of the same name.
/// </summary>
public class ActiveDirectoryGroupsSynchronizer(IMasterDatabaseFactory databaseFactory, LdapProvider ldapProvider) : IActiveDirectoryGroupsSynchronizer
{
    public const string LoginProvider = "Active Directory";

    public async Task SynchronizeGroupsAsync()
    {
        var logins = await databaseFactory.QueryAsync<IdentityUserLogin<string>, List<IdentityUserLogin<string>>>(q => q
            .Where(l => l.LoginProvider == LoginProvider && l.ProviderDisplayName != null).ToListAsync());
        // Keys ignore case, so "JDoe" and "jdoe" collapse into one entry; when several login rows
        // share a display name, the first row's user wins. UserId must parse as a Guid, or
        // Guid.Parse throws and the whole run stops.
        var usersByLogin = logins.GroupBy(l => l.ProviderDisplayName!, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(g => g.Key, g => Guid.Parse(g.First().UserId), StringComparer.OrdinalIgnoreCase);
        var groups = await databaseFactory.QueryAsync<UserGroup, List<long>>(q => q
            .Where(g => g.IsActiveDirectoryGroup).Select(g => g.Id).ToListAsync());

        foreach (var groupId in groups)
        {
            // Each group commits on its own, so if a later group fails, the groups already done
            // stay synchronized.
            await databaseFactory.RunInTransactionAsync(async db =>
            {
                var group = await db.FindAsync<UserGroup>(g => g.Id == groupId, q => q.Include(g => g.UserGroupUsers));
                // The group can vanish between reading the id list and this lookup; it is then
                // skipped.
                if (group == null)
                {
                    return;
                }

                var members = (await ldapProvider.GetGroupMemberLoginsAsync(group.Name))
                    .Where(usersByLogin.ContainsKey).Select(l => usersByLogin[l]).ToHashSet();
                // The links are copied with ToList first, because removing from the collection
                // while enumerating it would throw.
                foreach (var link in group.UserGroupUsers.Where(u => !members.Contains(u.UserId)).ToList())
                {
                    group.UserGroupUsers.Remove(link);
                }

                // Only members without an existing link are added, and members is a set, so no
                // user is linked twice.
                foreach (var userId in members.Where(id => group.UserGroupUsers.All(u => u.UserId != id)))
                {
                    group.UserGroupUsers.Add(new UserGroupUser { UserGroupId = group.Id, UserId = userId });
                }

                await db.CommitAsync();
            });
        }
    }
}
