/*
 * Tests the delete rules for work definitions and RPA parameters through their list services.
 * InsertAsync runs the database initializer, then commits one entity graph in its own transaction
 * and returns it. Ids of related objects set through navigation properties can be read from them
 * afterwards. TestUser and WorkEvents come from WorkTests through the static using.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.RpaParameters;
using EVVIVIO.Master.BusinessLogic.Services;
using EVVIVIO.Master.BusinessLogic.Services.Presentation;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.BusinessLogic.Exceptions;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using static Master.Tests.Services.WorkTests;

namespace Master.Tests.Services;

[Collection("Database")]
public class WorkDefinitionTests(DatabaseFixture fixture)
{
    private IMasterDatabaseFactory Factory => fixture.Services.GetRequiredService<IMasterDatabaseFactory>();

    private async Task<T> InsertAsync<T>(T entity) where T : class
    {
        using (var scope = fixture.Services.CreateScope())
        {
            await scope.ServiceProvider.GetRequiredService<IDbInitializer>().InitializeAsync();
        }

        await Factory.RunInTransactionAsync(async db =>
        {
            db.Insert(entity);
            await db.CommitAsync();
        });
        return entity;
    }

    [Fact]
    public async Task AWorkDefinitionIsKeptWhileASchedulerStartsItAndItsDeletionCancelsItsWaitingItems()
    {
        var definition = new WorkDefinition { Name = "wd-scheduled", Project = new RpaProject { Name = "wd-project" } };
        var item = await InsertAsync(new WorkItem { WorkDefinition = definition, WorkQueue = new WorkQueue { Name = "wd-queue" }, WorkStatus = WorkStatus.New });
        // The scheduler links to the definition by WorkDefinitionId, which is set once the item
        // insert has saved the definition.
        var scheduler = await InsertAsync(new Scheduler { WorkDefinitionId = definition.Id, ScheduleDefinition = new ScheduleDefinition { Name = "wd-schedule", CalendarStartTimes = "" } });
        var service = new WorkDefinitionListService(Factory, TestUser.Create(true));

        // While a scheduler starts the definition, DeleteByIdAsync refuses and maps each scheduler
        // id to its schedule definition's name.
        var refused = await service.DeleteByIdAsync(definition.Id);
        Assert.True(refused.HasAnyDependencies);
        Assert.Equal("wd-schedule", refused.Schedulers[scheduler.Id]);

        await Factory.RunInTransactionAsync(async db =>
        {
            // The find result is asserted non-null with !, because the scheduler was inserted
            // above.
            db.Delete((await db.FindAsync<Scheduler>(s => s.Id == scheduler.Id))!);
            await db.CommitAsync();
        });
        // With no scheduler left, deletion proceeds and the result reports HasQueue.
        var deleted = await service.DeleteByIdAsync(definition.Id);

        Assert.True(deleted.HasQueue);
        Assert.Null(await service.GetDefinitionByIdAsync(definition.Id));
        // The waiting item, still New, ends as Aborted once its definition is deleted.
        Assert.Equal(WorkStatus.Aborted, (await Factory.GetByIdAsync<WorkItem>(item.Id))!.WorkStatus);
    }

    [Fact]
    public async Task ASecretRpaParameterIsStoredEncryptedListedWithoutValueAndKeptWhileAWorkDefinitionUsesIt()
    {
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?> { ["EncryptionKey"] = "test-key" }).Build();
        var service = new ParameterListService(Factory, TestUser.Create(true), new CredentialManager(new SecretCipher(configuration)));
        // This AccessGroup insert exists so that InsertAsync runs the initializer before the
        // service writes its first row.
        await InsertAsync(new AccessGroup { Name = "rp-init" });

        var id = await service.CreateAsync(new RpaParameterModelCreate { Key = "rp-secret", Type = DataType.Password, Value = "s3cret" });
        await InsertAsync(new WorkDefinitionParameter { Name = "p", RpaParameterId = id, WorkDefinition = new WorkDefinition { Name = "rp-user", Project = new RpaProject { Name = "rp-project" } } });

        // GetByIdAsync returns the stored value, which for a Password parameter is not the
        // plaintext.
        Assert.NotEqual("s3cret", (await service.GetByIdAsync(id)).Value);
        // The listing gives a null Value for the secret parameter.
        Assert.Null((await service.ListAsync(null, [], 0, 100)).Items.Single(p => p.Id == id).Value);
        Assert.Equal(["rp-user"], (await service.ListDependentWorksAsync(id)).Select(w => w.Name));
        // Deletion is refused with ReferencesFoundException while a WorkDefinitionParameter points
        // at the parameter.
        await Assert.ThrowsAsync<ReferencesFoundException>(() => service.DeleteAsync(id));
    }
}
