/*
 * Builds the choice lists of the filter lookups. Entity lookups project each row to an id-title
 * pair, optionally narrowed first by a scope query. They then filter by exact id and by a
 * case-insensitive title substring, and return at most MaxChoices pairs sorted by title. User and
 * role lookups do the same with text ids, while enum lookups are computed in memory from the
 * enum's members. Some lookups are narrowed to a parent dependency or package, to undeleted rows,
 * or to the caller's access groups.
 */
using System.Globalization;
using System.Linq.Expressions;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.UserAuth;
using EVVIVIO.Master.EventHandling.Core.Data.Models;
using EVVIVIO.Master.Infrastructure;
using EVVIVIO.Master.Workflows.Contracts.Models;
using EVVIVIO.Master.Workflows.Core.Data.Models;
using EVVIVIO.Utilities.QLicenseCore;
using Microsoft.EntityFrameworkCore;
using Host = EVVIVIO.Master.Common.Models.Entities.Host;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// Choices of the filter lookups: the entities whose title contains the search text (any case),
/// or the one with the given id, ordered by title and at most <see cref="MaxChoices"/>; the members of
/// an enum in their order.
/// </summary>
public class FiltersService : IFiltersService
{
    /// <summary>
    /// Caps every database lookup, so a broad search returns only the first 100 titles in title
    /// order.
    /// </summary>
    private const int MaxChoices = 100;

    private readonly IMasterDatabaseFactory _databaseFactory;

    public FiltersService(IMasterDatabaseFactory databaseFactory)
    {
        _databaseFactory = databaseFactory;
    }

    public Task<List<IdTitlePair>> ListAgentsAsync(string? searchTerm, long? id) => LookupAsync<Agent>(a => new IdTitlePair { Id = a.Id, Title = a.Name }, searchTerm, id);

    public Task<List<IdTitlePair>> ListAgentGroupsAsync(string? searchTerm, long? id) => LookupAsync<AgentGroup>(g => new IdTitlePair { Id = g.Id, Title = g.Name }, searchTerm, id);

    public Task<List<IdTitlePair>> ListHostsAsync(string? searchTerm, long? id) => LookupAsync<Host>(h => new IdTitlePair { Id = h.Id, Title = h.Name }, searchTerm, id);

    /// <summary>
    /// The scope drops deleted work definitions before projection; the workflow schema lookup below
    /// does the same.
    /// </summary>
    public Task<List<IdTitlePair>> ListWorkDefinitionsAsync(string? searchTerm, long? id) =>
        LookupAsync<WorkDefinition>(w => new IdTitlePair { Id = w.Id, Title = w.Name }, searchTerm, id, q => q.Where(w => !w.IsDeleted));

    public Task<List<IdTitlePair>> ListWorkflowSchemaAsync(string? searchTerm, long? id) =>
        LookupAsync<WorkflowSchema>(w => new IdTitlePair { Id = w.Id, Title = w.Name }, searchTerm, id, q => q.Where(w => !w.IsDeleted));

    /// <summary>
    /// A licence without a name is listed and searched under its LicenseUid.
    /// </summary>
    public Task<List<IdTitlePair>> ListLicensesAsync(string? searchTerm, long? id) =>
        LookupAsync<RobotLicense>(l => new IdTitlePair { Id = l.Id, Title = l.Name ?? l.LicenseUid }, searchTerm, id);

    public Task<List<IdTitlePair>> ListProjectsAsync(string? searchTerm, long? id) => LookupAsync<RpaProject>(p => new IdTitlePair { Id = p.Id, Title = p.Name }, searchTerm, id);

    public Task<List<IdTitlePair>> ListWorkQueuesAsync(string? searchTerm, long? id) => LookupAsync<WorkQueue>(w => new IdTitlePair { Id = w.Id, Title = w.Name }, searchTerm, id);

    public Task<List<IdTitlePair>> ListDataQueuesAsync(string? searchTerm, long? id) => LookupAsync<DataQueue>(d => new IdTitlePair { Id = d.Id, Title = d.Name }, searchTerm, id);

    public Task<List<IdTitlePair>> ListScheduleTypesAsync(string? searchTerm, long? id) =>
        LookupAsync<ScheduleDefinition>(s => new IdTitlePair { Id = s.Id, Title = s.Name }, searchTerm, id);

    public Task<List<IdTitlePair>> ListDataAsync(string? searchTerm, long? id) => LookupAsync<RpaParameter>(p => new IdTitlePair { Id = p.Id, Title = p.Key }, searchTerm, id);

    public Task<List<IdTitlePair>> ListEventSubscriptionsAsync(string? searchTerm, long? id) =>
        LookupAsync<EventSubscription>(e => new IdTitlePair { Id = e.Id, Title = e.Name }, searchTerm, id);

    public async Task<List<IdTitlePair>> ListAccessGroupsAsync(string? searchTerm, long? id, IMasterUser user)
    {
        // For administrators, visible stays null and the scope returns the query unchanged, so
        // they see every group. Other users see only the groups whose ids GetAccessGroupIdsAsync
        // returns.
        var visible = user.IsAdmin ? null : await user.GetAccessGroupIdsAsync();
        return await LookupAsync<AccessGroup>(g => new IdTitlePair { Id = g.Id, Title = g.Name }, searchTerm, id,
            q => visible == null ? q : q.Where(g => visible.Contains(g.Id)));
    }

    /// <summary>
    /// The statuses the licence library gives a licence.
    /// </summary>
    public Task<List<IdTitlePair>> ListLicenseStatusAsync(string? searchTerm, string? id) => Task.FromResult(EnumLookup<LicenseStatus>(searchTerm, id));

    /// <summary>
    /// A text id that does not parse as a long becomes null, which turns the id filter off rather
    /// than matching nothing. So id "abc" lists every group that fits the search.
    /// </summary>
    public Task<List<IdTitlePair>> ListUserGroupsAsync(string? searchTerm, string? id) =>
        LookupAsync<UserGroup>(g => new IdTitlePair { Id = g.Id, Title = g.Name }, searchTerm, long.TryParse(id, out var groupId) ? groupId : null);

    /// <summary>
    /// The two choices of the robot licence filter on IsFree.
    /// </summary>
    public Task<List<IdTitlePair>> ListIsFreeAsync(string? searchTerm, string? id) => Task.FromResult(EnumLookup<IsFree>(searchTerm, id));

    public Task<List<IdTitlePair>> ListWorkflowStartTypeAsync(string? searchTerm, string? id) => Task.FromResult(EnumLookup<WorkflowStartTypes>(searchTerm, id));

    /// <summary>
    /// With <paramref name="baseEntityId"/>, only the licences of the versions of that dependency.
    /// </summary>
    public Task<List<IdTitlePair>> ListDependencyLicenseAsync(string? searchTerm, long? id, long? baseEntityId) =>
        LookupAsync<DependencyVersion>(v => new IdTitlePair { Id = v.License!.Id, Title = v.License.Name }, searchTerm, id,
            q => q.Where(v => v.License != null && (baseEntityId == null || v.DependencyId == baseEntityId)), true);

    /// <summary>
    /// With <paramref name="baseEntityId"/>, only the authors of the versions of that dependency.
    /// </summary>
    public Task<List<IdTitlePair>> ListDependencyAuthorAsync(string? searchTerm, long? id, long? baseEntityId) => baseEntityId == null
        ? LookupAsync<DependencyAuthor>(a => new IdTitlePair { Id = a.Id, Title = a.Name }, searchTerm, id)
        : LookupAsync<DependencyVersionAuthor>(a => new IdTitlePair { Id = a.DependencyAuthorId, Title = a.DependencyAuthor.Name }, searchTerm, id,
            q => q.Where(a => a.DependencyVersion.DependencyId == baseEntityId), true);

    /// <summary>
    /// With <paramref name="baseEntityId"/>, only the tags of that dependency.
    /// </summary>
    public Task<List<IdTitlePair>> ListDependencyTagAsync(string? searchTerm, long? id, long? baseEntityId) => baseEntityId == null
        ? LookupAsync<DependencyTag>(t => new IdTitlePair { Id = t.Id, Title = t.Name }, searchTerm, id)
        : LookupAsync<DependencyDependencyTag>(t => new IdTitlePair { Id = t.DependencyTagId, Title = t.DependencyTag.Name }, searchTerm, id,
            q => q.Where(t => t.DependencyId == baseEntityId), true);

    /// <summary>
    /// The authors of the feed's versions; with <paramref name="baseEntityId"/>, of that package's versions.
    /// </summary>
    public Task<List<IdTitlePair>> ListNugetAuthorAsync(string? searchTerm, long? id, long? baseEntityId) =>
        LookupAsync<EFNugetAuthor>(a => new IdTitlePair { Id = a.Id, Title = a.Name }, searchTerm, id,
            q => q.Where(a => a.Versions.Any(v => baseEntityId == null || v.NugetDependencyId == baseEntityId)));

    /// <summary>
    /// The tags of the feed's packages; with <paramref name="baseEntityId"/>, of that package.
    /// </summary>
    public Task<List<IdTitlePair>> ListNugetTagAsync(string? searchTerm, long? id, long? baseEntityId) =>
        LookupAsync<EFNugetTag>(t => new IdTitlePair { Id = t.Id, Title = t.Name }, searchTerm, id,
            q => q.Where(t => t.Dependencies.Any(d => baseEntityId == null || d.Id == baseEntityId)));

    /// <summary>
    /// Gives the same result as ListUsersAsync.
    /// </summary>
    public Task<List<TextIdTitlePair>> ListUserAsync(string? searchTerm, string? id) => ListUsersAsync(searchTerm, id);

    public Task<List<TextIdTitlePair>> ListUsersAsync(string? searchTerm, string? id) =>
        TextLookupAsync<MasterAppUser>(u => new TextIdTitlePair { Id = u.Id, Title = u.UserName! }, searchTerm, id);

    public Task<List<TextIdTitlePair>> ListUserRolesAsync(string? searchTerm, string? id) =>
        TextLookupAsync<MasterAppRole>(r => new TextIdTitlePair { Id = r.Id, Title = r.Name! }, searchTerm, id);

    /// <summary>
    /// Passes no search text and no id, so this returns the first MaxChoices templates by name.
    /// </summary>
    public Task<List<IdTitlePair>> ListRpaProjectTemplateAsync() =>
        LookupAsync<RpaProjectTemplate>(t => new IdTitlePair { Id = t.Id, Title = t.Name }, null, null);

    /// <summary>
    /// Shared query of the numeric lookups. The scope narrows the entity rows before projection,
    /// and distinct removes duplicate pairs.
    /// </summary>
    private Task<List<IdTitlePair>> LookupAsync<T>(Expression<Func<T, IdTitlePair>> pair, string? searchTerm, long? id,
        Func<IQueryable<T>, IQueryable<T>>? scope = null, bool distinct = false) where T : class
    {
        // The term is trimmed and lowered once here. A blank or whitespace-only search becomes
        // empty and turns the title filter off.
        var term = searchTerm?.Trim().ToLower();
        return _databaseFactory.QueryAsync<T, List<IdTitlePair>>(q =>
        {
            // Both filters run on the projected pair. The id compared is the pair's Id (for
            // example a licence id, not a version id), and the title searched is the projected
            // title. Lowering both sides makes "INV" match "Invoices".
            var pairs = (scope?.Invoke(q) ?? q).Select(pair)
                .Where(p => id == null || p.Id == id)
                .Where(p => string.IsNullOrEmpty(term) || p.Title.ToLower().Contains(term));
            // Distinct runs before OrderBy and Take, so duplicates do not use up the 100 slots.
            return (distinct ? pairs.Distinct() : pairs).OrderBy(p => p.Title).Take(MaxChoices).ToListAsync();
        });
    }

    /// <summary>
    /// The members of the enum in their order, by value (or name) and by a part of the name.
    /// </summary>
    private static List<IdTitlePair> EnumLookup<TEnum>(string? searchTerm, string? id) where TEnum : struct, Enum =>
        Enum.GetValues<TEnum>().Select(v => new IdTitlePair { Id = Convert.ToInt64(v, CultureInfo.InvariantCulture), Title = v.ToString() })
            .Where(p => string.IsNullOrEmpty(id) || p.Id.ToString(CultureInfo.InvariantCulture) == id || string.Equals(p.Title, id, StringComparison.OrdinalIgnoreCase))
            .Where(p => string.IsNullOrWhiteSpace(searchTerm) || p.Title.Contains(searchTerm.Trim(), StringComparison.OrdinalIgnoreCase))
            .ToList();

    /// <summary>
    /// Same filter, sort and cap as LookupAsync, for entities with text ids, but without a scope or
    /// distinct step; the id must match exactly.
    /// </summary>
    private Task<List<TextIdTitlePair>> TextLookupAsync<T>(Expression<Func<T, TextIdTitlePair>> pair, string? searchTerm, string? id) where T : class
    {
        var term = searchTerm?.Trim().ToLower();
        return _databaseFactory.QueryAsync<T, List<TextIdTitlePair>>(q => q.Select(pair)
            .Where(p => id == null || p.Id == id)
            .Where(p => string.IsNullOrEmpty(term) || p.Title.ToLower().Contains(term))
            .OrderBy(p => p.Title).Take(MaxChoices).ToListAsync());
    }
}
