/*
 * Builds a workflow list service by hand over the shared test database. Its workflow engine parts
 * come from a container of their own, and the user cache is held in memory. The test inserts two
 * workflows and a schedule definition, and then a scheduler for only one of the workflows in a
 * second transaction, which uses the ids that the first commit assigned. The used workflow must
 * report its scheduler's definition name and the free one null; the free one can then be deleted
 * and no longer appears in the list.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.UserAuth;
using EVVIVIO.Master.BusinessLogic.Cache;
using EVVIVIO.Master.BusinessLogic.Services;
using EVVIVIO.Master.BusinessLogic.Services.Presentation;
using EVVIVIO.Master.Common.Filters.Models.Filters.Workflows;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Infrastructure.Bootstrap;
using EVVIVIO.Master.Workflows.Core.Data.Models;
using EVVIVIO.Master.Workflows.Core.Engine;
using Master.Tests.Services;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Master.Tests.Mvc;

/// <summary>
/// The workflow list screen: a workflow that a scheduler starts is reported as used; one that none starts is not.
/// </summary>
[Collection("Database")]
public class WorkflowSchemasTests(DatabaseFixture fixture)
{
    [Fact]
    public async Task OnlyAWorkflowThatASchedulerStartsHasDependentSchedulers()
    {
        await using (var context = fixture.CreateContext())
        {
            await context.Database.EnsureCreatedAsync();
        }

        var factory = fixture.Services.GetRequiredService<IMasterDatabaseFactory>();
        // This provider holds only logging, the shared factory and what AddElsaProcess registers,
        // and the activity registry and runner come from it.
        var provider = new ServiceCollection().AddLogging().AddSingleton(factory).AddElsaProcess(new ConfigurationBuilder().Build()).BuildServiceProvider();
        var cache = new MasterUserCacheService(new MemoryCacheService<MasterUserCache>(new MemoryCache(new MemoryCacheOptions())), factory);
        var service = new WorkflowListService(factory, WorkTests.TestUser.Create(true), provider.GetRequiredService<ActivityRegistry>(),
            provider.GetRequiredService<WorkflowRunner>(), cache);
        var used = new WorkflowSchema { Name = "ws-used-" + Guid.NewGuid(), ActivitySequence = "{}", CreatedOn = DateTime.UtcNow };
        var free = new WorkflowSchema { Name = "ws-free-" + Guid.NewGuid(), ActivitySequence = "{}", CreatedOn = DateTime.UtcNow };
        var definition = new ScheduleDefinition { Name = "every-day", CalendarStartTimes = "[]", CreatedOn = DateTime.UtcNow };
        await factory.RunInTransactionAsync(async db =>
        {
            db.Insert(used);
            db.Insert(free);
            db.Insert(definition);
            await db.CommitAsync();
        });
        await factory.RunInTransactionAsync(async db =>
        {
            db.Insert(new Scheduler { ScheduleDefinitionId = definition.Id, WorkflowSchemaId = used.Id, CreatedOn = DateTime.UtcNow });
            await db.CommitAsync();
        });

        Assert.Equal(["every-day"], (await service.GetDependentSchedulersOfWorkflowAsync(used.Id))!.Values);
        // A workflow that no scheduler starts gets null, not an empty map.
        Assert.Null(await service.GetDependentSchedulersOfWorkflowAsync(free.Id));
        await service.DeleteByIdAsync(free.Id);
        Assert.DoesNotContain((await service.ListAsync(new WorkflowListFilter(), null, 0, 0)).Items, w => w.Id == free.Id);
    }
}
