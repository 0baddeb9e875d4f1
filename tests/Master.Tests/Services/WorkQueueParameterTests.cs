/*
 * Tests starting and soft-stopping a work definition, storing secret parameters, and building
 * schedule definitions from a calendar CSV. InitializeAsync is called once at the start of each
 * test. InsertAsync then only commits one entity graph per transaction. WorkService gets a
 * recording WorkEvents fake so the test can check the hub messages a start sends. NoValidLicenses
 * stands in for the license manager and reports no robot licenses.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.CompetitiveLicenses;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.ScheduleTypes;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Work;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services.License;
using EVVIVIO.Master.BusinessLogic.Services;
using EVVIVIO.Master.Common.Common;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Utilities.QLicenseCore;
using Master.Common;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using static Master.Tests.Services.WorkTests;

namespace Master.Tests.Services;

[Collection("Database")]
public class WorkQueueParameterTests(DatabaseFixture fixture)
{
    private IMasterDatabaseFactory Factory => fixture.Services.GetRequiredService<IMasterDatabaseFactory>();

    private async Task InitializeAsync()
    {
        using var scope = fixture.Services.CreateScope();
        await scope.ServiceProvider.GetRequiredService<IDbInitializer>().InitializeAsync();
    }

    private async Task<T> InsertAsync<T>(T entity) where T : class
    {
        await Factory.RunInTransactionAsync(async db =>
        {
            db.Insert(entity);
            await db.CommitAsync();
        });
        return entity;
    }

    [Fact]
    public async Task StartingAWorkDefinitionQueuesAWorkItemAndTellsTheListAndASoftStopDropsIt()
    {
        await InitializeAsync();
        var definition = await InsertAsync(new WorkDefinition
        {
            Name = "start-me", Project = new RpaProject { Name = "start-project" }, WorkQueue = new WorkQueue { Name = "start-queue" },
        });
        var sent = new List<(string Name, object[] Args)>();
        // Two WorkEvents fakes are made. Only the one given directly to WorkService records into
        // sent; the resources manager's fake discards its messages.
        var service = new WorkService(Factory, new WorkItemResourcesManager(Factory, new LocalAgentLocker(), new DateTimeProvider(), WorkEvents()),
            new NoValidLicenses(), new DateTimeProvider(), WorkEvents(sent), NullLogger<WorkService>.Instance);

        // A manual start that validates resources is refused with NoValidLicense, and no work item
        // id is returned.
        var refused = await service.StartAsync(new WorkLaunchModel { WorkDefinitionId = definition.Id, StartType = StartType.Manual, ValidateResources = true });
        // A scheduled start by the system user, without ValidateResources, is queued although no
        // license is valid.
        var started = await service.StartAsync(new WorkLaunchModel { WorkDefinitionId = definition.Id, StartType = StartType.Scheduled, User = SystemMasterUser.Create() });

        Assert.Equal((WorkItemStartStatus.NoValidLicense, null), (refused.WorkItemStartStatus, refused.WorkItemId));
        Assert.Equal(WorkItemStartStatus.Queued, started.WorkItemStartStatus);
        var item = (await Factory.GetByIdAsync<WorkItem>(started.WorkItemId!.Value))!;
        // The queued item takes the definition's queue, the scheduled start type and the system
        // login as its launch name.
        Assert.Equal((WorkStatus.New, definition.WorkQueueId!.Value, StartType.Scheduled, SystemMasterUser.SystemLogin), (item.WorkStatus, item.WorkQueueId, item.StartType, item.UserLaunchName));
        // Take(3) trims each message to its first three arguments. The expected list is one
        // definition status update for the new item, then one queue status update for the
        // definition with 1 and 0.
        Assert.Equal([$"WorkDefinitionStatusUpdate {item.Id} {definition.Id} New", $"WorkQueuesStatusUpdate {definition.Id} 1 0"],
            sent.Select(s => $"{s.Name} {string.Join(" ", s.Args.Take(3))}"));

        // A soft stop of the definition aborts its waiting item and sets SoftStopFlag on it.
        await service.SoftStopWorkAsync(definition.Id);

        item = (await Factory.GetByIdAsync<WorkItem>(item.Id))!;
        Assert.Equal((WorkStatus.Aborted, true), (item.WorkStatus, item.SoftStopFlag));
    }

    [Fact]
    public async Task ASecretParameterIsStoredEncryptedAndReadBackAsACredential()
    {
        await InitializeAsync();
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?> { ["EncryptionKey"] = "test-key" }).Build();
        // One cipher serves both CredentialManager and EncryptionService, so a value encrypted
        // through one can be decrypted through the other.
        var cipher = new SecretCipher(configuration);
        var service = new RpaParameterService(Factory, TestUser.Create(true), new CredentialManager(cipher), new EncryptionService(cipher));

        await service.UpdateOrCreateByKeyAsync("secret-password", "s3cret", "a password", DataType.Password);

        var stored = await Factory.QueryAsync<RpaParameter, string?>(q => q.Where(p => p.Key == "secret-password").Select(p => p.Value).SingleAsync());
        Assert.NotEqual("s3cret", stored);
        // GetCredentialByKey gives back the plaintext, while GetValueByKey throws
        // InvalidOperationException for a Password parameter.
        Assert.Equal("s3cret", await service.GetCredentialByKey("secret-password"));
        await Assert.ThrowsAsync<InvalidOperationException>(() => service.GetValueByKey("secret-password"));
    }

    [Fact]
    public async Task AScheduleDefinitionIsMadeFromACalendarCsvAndKeptWhileASchedulerUsesIt()
    {
        await InitializeAsync();
        // The CSV has a "Year,Jan" header and one 2031 row whose January cell lists days 1 to 28.
        // The assertion below shows the reader returns the remaining January days: 31 minus 28
        // leaves 29, 30 and 31.
        var csv = "Year,Jan\r\n2031,\"" + string.Join(",", Enumerable.Range(1, 28)) + "\"";
        var workDays = new WorkCalendarCsvReader(2031).Read(csv);
        var service = new ScheduleTypeService(Factory, new DateTimeProvider());

        var id = await service.AddAsync(new ScheduleDefinitionModelCreate
        {
            Name = "csv-calendar", ScheduleMode = ScheduleMode.Calendar, CalendarStartTimes = "09:00, 18:30",
            CalendarData = string.Join(";", workDays.Select(d => d.ToString("yyyy-MM-dd"))),
        });
        // An active scheduler that uses the definition is what makes the deletion below throw.
        await InsertAsync(new Scheduler { ScheduleDefinitionId = id, IsActive = true });

        var definition = await service.GetByIdAsync(id);
        Assert.Equal(workDays.Select(DateOnly.FromDateTime), definition.CalendarDates);
        Assert.Equal([29, 30, 31], definition.CalendarDates.Select(d => d.Day));
        // The stored start times come back without the space after the comma.
        Assert.Equal("09:00,18:30", definition.CalendarStartTimes);
        Assert.Single(definition.DependentSchedulers);
        await Assert.ThrowsAsync<InvalidOperationException>(() => service.DeleteAsync(id));
        // A minute field of 61 is outside the cron range of 0 to 59, so adding this definition
        // throws.
        await Assert.ThrowsAnyAsync<Exception>(() => service.AddAsync(new ScheduleDefinitionModelCreate { Name = "bad", ScheduleMode = ScheduleMode.Cron, CronExpression = "61 * * * *" }));
    }

    /// <summary>
    /// Reports an empty license list; the other members throw, so any call to them fails the test.
    /// </summary>
    private sealed class NoValidLicenses : ICompetitiveLicenseManager
    {
        public Task<IEnumerable<RobotLicense>> GetValidRobotLicensesAsync() => Task.FromResult(Enumerable.Empty<RobotLicense>());

        public LicenseInfo ValidateRobotLicense(string license) => throw new NotSupportedException();

        public Task UnlockAllLicensesAsync(UnlockLicensesRequest request) => throw new NotSupportedException();
    }
}
