using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Filters.Models.Paging;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.UserAuth;
using EVVIVIO.Master.Common.ViewModels;
using EVVIVIO.Master.Common.ViewModels.Lists;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// The user administration list, built in memory from the given users with their roles, user
/// groups, directory logins and employee cards.
/// </summary>
public class AdminService : IAdminService
{
    private readonly IMasterDatabaseFactory _databaseFactory;

    public AdminService(IMasterDatabaseFactory databaseFactory)
    {
        _databaseFactory = databaseFactory;
    }

    public async Task<ListItemsResult<AdminListItem>> ListAsync(AdminListFilter? filter, List<MasterAppUser> users,
        Dictionary<string, IList<string>> rolesOfUsers, IEnumerable<ListSortingModel>? sorters, int skip, int take)
    {
        var groups = await _databaseFactory.QueryAsync<UserGroupUser, List<UserGroupUser>>(q => q.ToListAsync(), q => q.Include(u => u.UserGroup));
        var groupsOfUsers = groups.ToLookup(u => u.UserId.ToString(), u => u.UserGroup.Name);
        var directoryUsers = (await _databaseFactory.QueryAsync<IdentityUserLogin<string>, List<string>>(q => q
            .Where(l => l.LoginProvider == "Active Directory" || l.LoginProvider == "Kerberos").Select(l => l.UserId).ToListAsync())).ToHashSet();
        var cards = (await _databaseFactory.QueryAsync<EmployeeCard>(q => q.ToListAsync()))
            .GroupBy(c => c.IdentityUserId).ToDictionary(g => g.Key, g => g.First());
        // The role filter chooses role ids; the rows hold the roles' names.
        var roleNames = await _databaseFactory.QueryAsync<MasterAppRole, Dictionary<string, string>>(q => q.ToDictionaryAsync(r => r.Id, r => r.Name!));
        foreach (var item in filter?.CustomFilters.Where(f => f.FieldId == nameof(AdminListItem.Roles) && f.Value != null) ?? [])
        {
            item.Value = string.Join(',', item.Value.Split(',').Select(id => roleNames.GetValueOrDefault(id.Trim(), id)));
        }

        return await users
            .Select(u =>
            {
                var row = Row(u);
                row.Roles = rolesOfUsers.TryGetValue(u.Id, out var roles) ? roles.Order().ToList() : [];
                row.Groups = groupsOfUsers[u.Id].Order().ToList();
                row.AD = directoryUsers.Contains(u.Id);
                if (cards.TryGetValue(u.Id, out var card))
                {
                    row.EmployeeId = card.EmployeeId!;
                    row.EmployeeFullName = card.EmployeeFullName!;
                    row.DepartmentId = card.DepartmentId!;
                    row.DepartmentName = card.DepartmentName!;
                }

                return row;
            })
            .AsQueryable()
            .SearchAll(filter).Filter(filter)
            .Sort(sorters, nameof(AdminListItem.Name))
            .ToPageAsync(skip, take);
    }

    /// <summary>
    /// The row of the user with what the user record holds; roles, groups and the employee card
    /// are not read here.
    /// </summary>
    public AdminListItem? GetById(IEnumerable<MasterAppUser> users, string? id)
    {
        var user = users.FirstOrDefault(u => u.Id == id);
        return user == null ? null : Row(user);
    }

    /// <summary>
    /// A user whose lockout is switched off is blocked by an administrator; one whose lockout end is
    /// ahead is locked by failed sign-ins until then.
    /// </summary>
    private static AdminListItem Row(MasterAppUser user) => new()
    {
        Id = user.Id,
        Name = user.UserName!,
        Email = user.Email!,
        Status = (!user.LockoutEnabled ? UserStatus.Blocked : user.LockoutEnd > DateTimeOffset.Now ? UserStatus.Locked : UserStatus.Active).ToString(),
        Roles = [],
        Groups = [],
    };
}
