/*
 * Builds one work definition with its own queue and four work items in the statuses New, New,
 * InWork and Ok. It then reads the queue's row through the queue service as an administrator. The
 * row must count two waiting items and one running item, and the Ok item counts in neither.
 * Deleting the queue must fail with a reference error, because the definition still points to it.
 */
using EVVIVIO.Master.BusinessLogic.Exceptions;
using EVVIVIO.Master.BusinessLogic.Services;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using Master.Tests.Services;
using Microsoft.Extensions.DependencyInjection;

namespace Master.Tests.Mvc;

/// <summary>
/// The work queue screens: a queue counts its waiting and running work items, and is not deleted while a work definition uses it.
/// </summary>
[Collection("Database")]
public class WorkQueuesTests(DatabaseFixture fixture)
{
    [Fact]
    public async Task AQueueCountsItsWaitingAndRunningItemsAndIsKeptWhileUsed()
    {
        await using (var context = fixture.CreateContext())
        {
            // EnsureCreatedAsync makes the schema only when the database does not exist yet, so
            // the test works whichever test of the collection runs first.
            await context.Database.EnsureCreatedAsync();
        }

        var factory = fixture.Services.GetRequiredService<IMasterDatabaseFactory>();
        var definition = new WorkDefinition { Name = "wq-def", Project = new RpaProject { Name = "wq-project" }, WorkQueue = new WorkQueue { Name = "wq-" + Guid.NewGuid() } };
        await factory.RunInTransactionAsync(async db =>
        {
            db.Insert(definition);
            foreach (var status in new[] { WorkStatus.New, WorkStatus.New, WorkStatus.InWork, WorkStatus.Ok })
            {
                db.Insert(new WorkItem { WorkDefinition = definition, WorkQueue = definition.WorkQueue!, WorkStatus = status, CreationTime = DateTime.UtcNow });
            }

            await db.CommitAsync();
        });
        var service = new WorkQueuesService(factory, WorkTests.TestUser.Create(true));

        // The filter by the new queue's id leaves exactly one row, and Single fails if the listing
        // returns none or several.
        var row = (await service.ListAsync(new WorkQueueListFilter { WorkQueueId = definition.WorkQueueId })).Items.Single();
        Assert.Equal((2, 1), (row.State.NewElementsCount, row.State.ProcessingElementsCount));
        await Assert.ThrowsAsync<ReferencesFoundException>(() => service.DeleteAsync(definition.WorkQueueId!.Value));
    }
}
