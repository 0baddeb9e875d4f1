/*
 * Finds which users and which access-group-to-user-group links depend on a role, both read from
 * the database by role id. User ids come back as Guids and links as pairs of names.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models.Entities;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// What depends on a role: the users that hold it and the access group links that grant it.
/// </summary>
public class RolesService : IRolesService
{
    private readonly IMasterDatabaseFactory _databaseFactory;

    public RolesService(IMasterDatabaseFactory databaseFactory)
    {
        _databaseFactory = databaseFactory;
    }

    public async Task<List<Guid>> GetDependentUserIdsAsync(string roleId)
    {
        var userIds = await _databaseFactory.QueryAsync<IdentityUserRole<string>, List<string>>(q => q
            .Where(r => r.RoleId == roleId).Select(r => r.UserId).ToListAsync());
        // User ids are stored as strings; any that do not parse as a Guid are left out.
        return userIds.Select(id => Guid.TryParse(id, out var guid) ? guid : (Guid?)null).OfType<Guid>().ToList();
    }

    public async Task<List<KeyValuePair<string, string>>> GetDependentAccessGroupUserGroupRelationsAsync(string roleId)
    {
        // Links store the role id as a Guid, so a role id that is not one cannot match anything
        // and gives an empty list.
        if (!Guid.TryParse(roleId, out var roleGuid))
        {
            return [];
        }

        // Each pair maps the access group name to the user group name, sorted by those names; the
        // names are selected in the query and paired in memory afterwards.
        return await _databaseFactory.QueryAsync<AccessGroupToUserGroup, List<KeyValuePair<string, string>>>(async q =>
            (await q.Where(l => l.RoleId == roleGuid)
                .OrderBy(l => l.AccessGroup.Name).ThenBy(l => l.UserGroup.Name)
                .Select(l => new { AccessGroup = l.AccessGroup.Name, UserGroup = l.UserGroup.Name })
                .ToListAsync())
            .Select(l => new KeyValuePair<string, string>(l.AccessGroup, l.UserGroup)).ToList());
    }
}
