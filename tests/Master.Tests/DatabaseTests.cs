/*
 * Checks the database layer against the shared test database. The initializer can run twice and
 * still leaves one admin, three roles and one CSV limit setting; an agent graph written in one
 * transaction reads back with its relations; and a transaction whose callback throws writes
 * nothing. Each test runs the initializer itself, because any of them may be the first to run
 * after the fixture drops the database.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.UserAuth;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Master.Tests;

[Collection("Database")]
public class DatabaseTests(DatabaseFixture fixture)
{
    /// <summary>
    /// Resolved anew from the shared provider on each use.
    /// </summary>
    private IMasterDatabaseFactory Factory => fixture.Services.GetRequiredService<IMasterDatabaseFactory>();

    private async Task InitializeAsync()
    {
        // A fresh scope for each run, disposed when the initializer finishes.
        using var scope = fixture.Services.CreateScope();
        await scope.ServiceProvider.GetRequiredService<IDbInitializer>().InitializeAsync();
    }

    [Fact]
    public async Task InitializerSeedsOnceAndKeepsWhatExists()
    {
        await InitializeAsync();
        // The second run must add nothing: one admin, one CsvExportRecordsLimit setting and three
        // roles are still expected.
        await InitializeAsync();

        using var scope = fixture.Services.CreateScope();
        var users = scope.ServiceProvider.GetRequiredService<UserManager<MasterAppUser>>();
        var admin = await users.FindByNameAsync("admin");
        Assert.NotNull(admin);
        // The password is the one the fixture supplies as DefaultAdmin:Password.
        Assert.True(await users.CheckPasswordAsync(admin, "Admin123!"));
        Assert.Equal(["Admin"], await users.GetRolesAsync(admin));
        Assert.Equal(1, await Factory.CountAsync<Setting>(s => s.SettingType == SettingType.CsvExportRecordsLimit));
        await using var context = fixture.CreateContext();
        Assert.Equal(3, await context.Roles.CountAsync());
    }

    [Fact]
    public async Task EntitiesAndTheirRelationsMakeARoundTrip()
    {
        await InitializeAsync();
        await Factory.RunInTransactionAsync(async db =>
        {
            // The same group object is both the agent's access group and the agent group's access
            // group, so both links must end on one row, as checked below.
            var group = new AccessGroup { Name = "round-trip" };
            db.Insert(new Agent
            {
                Name = "robot-1", Key = Guid.NewGuid(), AccessGroup = group,
                Host = new Host { Name = "host-1" }, Detailed = new DetailedAgent(),
                AgentGroups = [new AgentGroup { Name = "agents-1", AccessGroups = [group] }],
            });
            await db.CommitAsync();
        });

        var agent = await Factory.QuerySingleAsync<Agent>(q => q.FirstOrDefaultAsync(a => a.Name == "robot-1"),
            include: q => q.Include(a => a.Host).Include(a => a.AgentGroups).ThenInclude(g => g.AccessGroups));

        Assert.Equal("host-1", agent!.Host!.Name);
        Assert.Equal("round-trip", agent.AgentGroups.Single().AccessGroups.Single().Name);
        Assert.Equal(agent.AccessGroupId, agent.AgentGroups.Single().AccessGroups.Single().Id);
        // Queries from the group side, through its Agents navigation, so the many-to-many link is
        // checked in both directions.
        Assert.True(await Factory.HasAnyAsync<AgentGroup>(g => g.Agents.Any(a => a.Id == agent.Id)));
        Assert.Equal("robot-1", (await Factory.GetByIdAsync<Agent>(agent.Id))!.Name);
    }

    [Fact]
    public async Task AFailedTransactionLeavesNothingBehind()
    {
        await InitializeAsync();

        // The callback inserts, runs a query in the same transaction, then throws; the exception
        // must reach the caller.
        await Assert.ThrowsAsync<InvalidOperationException>(() => Factory.RunInTransactionAsync(async db =>
        {
            db.Insert(new AccessGroup { Name = "not-committed" });
            await db.FindAsync<AccessGroup>(g => g.Name == "not-committed");
            throw new InvalidOperationException();
        }));
        // This transaction inserts the same row but never calls CommitAsync, so it must not be
        // saved either.
        await Factory.RunInTransactionAsync(db =>
        {
            db.Insert(new AccessGroup { Name = "not-committed" });
            return Task.CompletedTask;
        });

        // Neither insert may be found.
        Assert.False(await Factory.HasAnyAsync<AccessGroup>(g => g.Name == "not-committed"));
    }
}
