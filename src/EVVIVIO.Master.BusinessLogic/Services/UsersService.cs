/*
 * Manages users with the request's own UserManager and database factory. Users are linked to user
 * groups through UserGroupUser (member) and UserGroupAdmin (administrator) rows, whose UserId is a
 * Guid parsed from the Identity string id. Group changes load each UserGroup with its link
 * collections, add or remove links, and commit once in a transaction. The class also builds screen
 * data for the current user: the access groups they may pick and the controller actions they may
 * run, both resolved synchronously through IMasterUser.
 */
using System.Reflection;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Services.Abstractions;
using EVVIVIO.Master.Common.UserAuth;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.EntityFrameworkCore;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// Users (ASP.NET Identity) with their user group memberships, and what the current user may pick
/// and run on the screens.
/// </summary>
public class UsersService : IUsersService
{
    private readonly UserManager<MasterAppUser> _userManager;
    private readonly IMasterDatabaseFactory _database;
    private readonly IMasterUser _currentUser;

    public UsersService(UserManager<MasterAppUser> userManager, IMasterDatabaseFactory database, IMasterUser currentUser)
    {
        _userManager = userManager;
        _database = database;
        _currentUser = currentUser;
    }

    public async Task<MasterAppUser?> GetUserAsync(string? userId) =>
        string.IsNullOrEmpty(userId) ? null : await _userManager.FindByIdAsync(userId);

    public MasterAppUser? GetUser(string? userId) =>
        string.IsNullOrEmpty(userId) ? null : _userManager.Users.FirstOrDefault(u => u.Id == userId);

    public Task<Dictionary<string, string>> GetUserNamesByIdsDictionary() =>
        _userManager.Users.ToDictionaryAsync(u => u.Id, u => u.UserName ?? string.Empty);

    /// <summary>
    /// Removes the user from every user group (as member and as administrator), then the user.
    /// </summary>
    public async Task DeleteAsync(MasterAppUser user)
    {
        // An id that is not a Guid cannot have group links, so the cleanup is skipped and only the
        // Identity user is deleted.
        if (Guid.TryParse(user.Id, out var userId))
        {
            // Both id lists are read before the transaction. Union then drops a group the user
            // both belongs to and administers, so each group is loaded once: for example, [3, 5]
            // and [5] give [3, 5].
            var memberOf = await _database.QueryAsync<UserGroupUser, List<long>>(q => q.Where(l => l.UserId == userId).Select(l => l.UserGroupId).ToListAsync());
            var adminOf = await _database.QueryAsync<UserGroupAdmin, List<long>>(q => q.Where(l => l.UserId == userId).Select(l => l.UserGroupId).ToListAsync());
            await _database.RunInTransactionAsync(async db =>
            {
                foreach (var groupId in memberOf.Union(adminOf))
                {
                    var group = await db.FindAsync<UserGroup>(g => g.Id == groupId, q => q.Include(g => g.UserGroupUsers).Include(g => g.UserGroupAdmins));
                    if (group == null)
                    {
                        continue;
                    }

                    // ToList copies the matching links first, because removing from the collection
                    // while enumerating it would throw.
                    foreach (var link in group.UserGroupUsers.Where(l => l.UserId == userId).ToList())
                    {
                        group.UserGroupUsers.Remove(link);
                    }

                    foreach (var link in group.UserGroupAdmins.Where(l => l.UserId == userId).ToList())
                    {
                        group.UserGroupAdmins.Remove(link);
                    }
                }

                await db.CommitAsync();
            });
        }

        // The group links are already committed here, so a failed Identity delete still leaves the
        // user outside every group.
        var result = await _userManager.DeleteAsync(user);
        if (!result.Succeeded)
        {
            throw new InvalidOperationException(string.Join("; ", result.Errors.Select(e => e.Description)));
        }
    }

    public Task<int> GetUsersCountAsync(CancellationToken cancellationToken) => _userManager.Users.CountAsync(cancellationToken);

    public async Task<List<long>> GetUserGroupsAsync(MasterAppUser user)
    {
        if (!Guid.TryParse(user.Id, out var userId))
        {
            return [];
        }

        return await _database.QueryAsync<UserGroupUser, List<long>>(q => q.Where(l => l.UserId == userId).Select(l => l.UserGroupId).OrderBy(id => id).ToListAsync());
    }

    /// <summary>
    /// Makes the user a member of exactly the given groups.
    /// </summary>
    public async Task UpdateUserGroupsAsync(MasterAppUser user, List<long> userGroupIds)
    {
        // Guid.Parse throws a FormatException for an id that is not a Guid, whereas
        // GetUserGroupsAsync returns an empty list for one.
        var userId = Guid.Parse(user.Id);
        var current = await GetUserGroupsAsync(user);
        // A null list means no groups, so the user leaves every group; duplicate ids are dropped.
        var wanted = (userGroupIds ?? []).Distinct().ToList();
        // changed is the symmetric difference of the stored and the wanted ids. For example,
        // current [1, 2] and wanted [2, 3] give [1, 3], and each of those groups has its link
        // toggled below.
        var changed = current.Except(wanted).Union(wanted.Except(current)).ToList();
        if (changed.Count == 0)
        {
            return;
        }

        await _database.RunInTransactionAsync(async db =>
        {
            foreach (var groupId in changed)
            {
                // An unknown group id throws before CommitAsync is reached, so none of the
                // membership changes are committed.
                var group = await db.FindAsync<UserGroup>(g => g.Id == groupId, q => q.Include(g => g.UserGroupUsers))
                            ?? throw new Common.Infrastructure.Exceptions.ItemNotFoundException($"User group {groupId} not found");
                var link = group.UserGroupUsers.FirstOrDefault(l => l.UserId == userId);
                // An existing link means the group was stored but not wanted, so it is removed; no
                // link means the reverse, so one is added.
                if (link != null)
                {
                    group.UserGroupUsers.Remove(link);
                }
                else
                {
                    group.UserGroupUsers.Add(new UserGroupUser { UserGroupId = groupId, UserId = userId });
                }
            }

            await db.CommitAsync();
        });
    }

    public async Task<Dictionary<string, IList<string>>> GetAllUsersGroupsAsync()
    {
        // Expression trees cannot contain tuple literals, so the query selects an anonymous type
        // and the tuples are built in memory after ToListAsync.
        var links = await _database.QueryAsync<UserGroupUser, List<(Guid UserId, string Name)>>(async q =>
            (await q.OrderBy(l => l.UserGroup.Name).Select(l => new { l.UserId, l.UserGroup.Name }).ToListAsync())
            .Select(l => (l.UserId, l.Name)).ToList());
        // Keys are Guid strings compared case-insensitively, so an upper-case id still finds the
        // lower-case Guid.ToString key. Each list keeps the group-name order of the query.
        return links.GroupBy(l => l.UserId.ToString())
            .ToDictionary(g => g.Key, g => (IList<string>)g.Select(l => l.Name).ToList(), StringComparer.OrdinalIgnoreCase);
    }

    public List<SelectListItem> SelectColumnsAuthorizedForUser(long? selectedAccessGroupId) =>
        _currentUser.ListAvailableGroupsAsync().GetAwaiter().GetResult()
            .OrderBy(g => g.Value)
            .Select(g => new SelectListItem(g.Value, g.Key.ToString(System.Globalization.CultureInfo.InvariantCulture), g.Key == selectedAccessGroupId))
            .ToList();

    /// <summary>
    /// The ids of the access groups the user may see, as <typeparamref name="T"/> (long or long?).
    /// </summary>
    public List<T> SelectColumnsAuthorizedForUser<T>()
    {
        // For long? the underlying long is used, because Convert.ChangeType cannot target a
        // Nullable type; the boxed long is then cast to T.
        var target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
        return _currentUser.ListAvailableGroupsAsync().GetAwaiter().GetResult().Keys
            .Select(id => (T)Convert.ChangeType(id, target, System.Globalization.CultureInfo.InvariantCulture))
            .ToList();
    }

    /// <summary>
    /// The controller's actions whose permission policies (if any) the current user has.
    /// </summary>
    public List<string> SelectActionsForController(Controller controller)
    {
        var actions = new List<string>();
        foreach (var method in controller.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
        {
            // Special-name methods such as property accessors, [NonAction] methods and overloads
            // of a name already added are skipped, so each action name appears at most once.
            if (method.IsSpecialName || method.GetCustomAttribute<NonActionAttribute>() != null || actions.Contains(method.Name))
            {
                continue;
            }

            // All over no attributes is true, so an action without Authorize is listed. A null
            // policy or one that is not a PermissionEnum name also passes; only recognised
            // permissions are checked against the current user.
            var allowed = method.GetCustomAttributes<AuthorizeAttribute>(true)
                .Select(a => a.Policy)
                .All(policy => policy == null || !Enum.TryParse<PermissionEnum>(policy, out var permission)
                                              || _currentUser.HasPermissionAsync(permission).GetAwaiter().GetResult());
            if (allowed)
            {
                actions.Add(method.Name);
            }
        }

        return actions;
    }
}
