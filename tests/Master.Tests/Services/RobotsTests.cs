/*
 * Tests agent administration against the shared database. It covers the agent list filtered by the
 * user's access groups and paged, and the refusal to delete an agent group or a host while agents
 * still refer to it. UserProxy builds the signed-in user the services receive from a list of
 * access group ids, and other test classes use it too.
 */
using System.Reflection;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.BusinessLogic.Exceptions;
using EVVIVIO.Master.BusinessLogic.Services;
using EVVIVIO.Master.BusinessLogic.Services.Presentation;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Filters.Models.Paging;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using Microsoft.Extensions.DependencyInjection;

namespace Master.Tests.Services;

[Collection("Database")]
public class RobotsTests(DatabaseFixture fixture)
{
    private IMasterDatabaseFactory Db => fixture.Services.GetRequiredService<IMasterDatabaseFactory>();

    private readonly string _prefix = Guid.NewGuid().ToString("N")[..8];

    [Fact]
    public async Task AgentListShowsTheUsersAccessGroupsOnePageAtATime()
    {
        await InitializeAsync();
        AccessGroup mine = new() { Name = _prefix + "-mine" }, other = new() { Name = _prefix + "-other" };
        // Agents 1 and 4 are in mine, 2 is in no group and 3 is in other, so the restricted user
        // sees 1, 2 and 4.
        await InsertAsync(NewAgent("1", mine), NewAgent("2", null), NewAgent("3", other), NewAgent("4", mine));
        var service = new AgentListService(Db, UserProxy.Create([mine.Id]));

        // Skips one and takes two of 4, 2, 1 sorted by name descending, which leaves 2 and 1.
        var page = await service.ListAsync(new AgentListFilter { SearchTerm = _prefix },
            [new ListSortingModel { Field = "Agent.Name", Dir = SortType.Descending }], 1, 2);

        Assert.Equal(3, page.Total);
        Assert.Equal([_prefix + "-2", _prefix + "-1"], page.Items.Select(i => i.Agent.Name));
    }

    [Fact]
    public async Task AgentGroupIsDeletedOnlyOnceNoAgentIsBound()
    {
        await InitializeAsync();
        var agent = NewAgent("1", null);
        var group = new AgentGroup { Name = _prefix };
        agent.AgentGroups.Add(group);
        await InsertAsync(agent);
        var admin = UserProxy.Create(null);
        var groups = new AgentGroupsService(Db, admin);

        // The bound agent blocks deletion, and the group is still there after the failed attempt.
        await Assert.ThrowsAsync<ReferencesFoundException>(() => groups.DeleteAsync(group.Id));
        Assert.NotNull(await groups.GetByIdAsync(group.Id));

        // Deleting the agent removes the binding, so the second attempt succeeds.
        await new AgentListService(Db, admin).DeleteByIdAsync(agent.Id);
        await groups.DeleteAsync(group.Id);
        Assert.Null(await groups.GetByIdAsync(group.Id));
    }

    [Fact]
    public async Task HostWithAgentsIsNotDeleted()
    {
        await InitializeAsync();
        var agent = NewAgent("1", null);
        agent.Host = new Host { Name = _prefix, Key = Guid.NewGuid() };
        await InsertAsync(agent);

        // Deletion reports the dependent agents keyed by agent id instead of throwing, and it
        // leaves the host in place.
        var result = await new HostListService(Db, UserProxy.Create(null), null!).DeleteByIdAsync(agent.Host.Id);

        Assert.True(result.HasAnyDependencies);
        Assert.Equal([agent.Id], result.DependentAgents.Keys);
        Assert.NotNull(await Db.GetByIdAsync<Host>(agent.Host.Id));
    }

    /// <summary>
    /// Each agent gets a random key and a new detail record, and its group, if any, is inserted
    /// along with it.
    /// </summary>
    private Agent NewAgent(string suffix, AccessGroup? group) =>
        new() { Name = _prefix + "-" + suffix, Key = Guid.NewGuid(), AccessGroup = group, Detailed = new DetailedAgent() };

    /// <summary>
    /// All agents are inserted in one transaction together with the groups and hosts they refer to.
    /// </summary>
    private Task InsertAsync(params Agent[] agents) => Db.RunInTransactionAsync(async db =>
    {
        foreach (var agent in agents)
        {
            db.Insert(agent);
        }

        await db.CommitAsync();
    });

    private async Task InitializeAsync()
    {
        using var scope = fixture.Services.CreateScope();
        await scope.ServiceProvider.GetRequiredService<IDbInitializer>().InitializeAsync();
    }

    /// <summary>
    /// A signed-in user: an administrator without access groups, else restricted to them.
    /// </summary>
    public class UserProxy : DispatchProxy
    {
        /// <summary>
        /// Null means an administrator; otherwise these are the group ids the user may see.
        /// </summary>
        private List<long>? _groups;

        public static IMasterUser Create(List<long>? groups)
        {
            // Create returns an instance of a generated type deriving from UserProxy, so the cast
            // through object reaches the field.
            var user = Create<IMasterUser, UserProxy>();
            ((UserProxy)(object)user)._groups = groups;
            return user;
        }

        /// <summary>
        /// Only the IsAdmin getter and GetAccessGroupIdsAsync are answered, the latter with an
        /// empty list for an administrator. Any other member throws NotSupportedException, so a
        /// service that calls anything else fails at once.
        /// </summary>
        protected override object? Invoke(MethodInfo? method, object?[]? args) => method!.Name switch
        {
            "get_IsAdmin" => _groups == null,
            nameof(IMasterUser.GetAccessGroupIdsAsync) => Task.FromResult(_groups ?? []),
            _ => throw new NotSupportedException(method.Name),
        };
    }
}
