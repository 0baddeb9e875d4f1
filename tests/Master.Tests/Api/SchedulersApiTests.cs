/*
 * Tests V2 scheduling endpoints over the shared database. It covers cron validation and listing of
 * schedule definitions, narrowing the scheduler list to one access group, and refusing to delete a
 * mail account that a workflow still uses. Each test initializes the database through FactoryAsync
 * and inserts its own rows in transactions. Each then builds its controller with real list
 * services, a test user and a feature manager that reports every feature off, and checks both the
 * action results and the stored rows.
 */
using AutoMapper;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.BusinessLogic.Exceptions;
using EVVIVIO.Master.BusinessLogic.Services;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Contracts.Requests.V2.SchedulerDefinitions;
using EVVIVIO.Master.Contracts.Requests.V2.Schedulers;
using EVVIVIO.Master.Contracts.Responses.V2.ScheduleDefinitions;
using EVVIVIO.Master.Contracts.Responses.V2.Schedulers;
using EVVIVIO.Master.Workflows.Contracts.Models;
using EVVIVIO.Master.Workflows.Contracts.Models.Parameters;
using EVVIVIO.Master.Workflows.Core.Data.Models;
using EVVIVIO.Master.Workflows.Core.Data.Serializers;
using Master.Api.Controllers.V2;
using Master.Api.Mappings;
using Master.Api.Validators;
using Master.Common;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.FeatureManagement;
using static Master.Tests.Services.WorkTests;

namespace Master.Tests.Api;

[Collection("Database")]
public class SchedulersApiTests(DatabaseFixture fixture)
{
    /// <summary>
    /// Every IsEnabledAsync call answers false, so any controller code guarded by a feature flag
    /// takes its disabled path.
    /// </summary>
    private static readonly IFeatureManager NoAudit = Fake<IFeatureManager>.With(new() { ["IsEnabledAsync"] = _ => Task.FromResult(false) });

    /// <summary>
    /// Initialization runs inside a scope disposed on return, while the returned factory comes from
    /// the root provider and stays valid afterwards.
    /// </summary>
    private async Task<IMasterDatabaseFactory> FactoryAsync()
    {
        using var scope = fixture.Services.CreateScope();
        await scope.ServiceProvider.GetRequiredService<IDbInitializer>().InitializeAsync();
        return fixture.Services.GetRequiredService<IMasterDatabaseFactory>();
    }

    [Fact]
    public async Task AScheduleDefinitionWithAnInvalidCronIsRefusedAndAValidOneIsCreatedAndListed()
    {
        var mapper = new MapperConfiguration(c => c.AddProfile<ScheduleDefinitionApiMappingProfile>()).CreateMapper();
        var controller = new ScheduleDefinitionsApiNewController(new ScheduleTypeService(await FactoryAsync(), new DateTimeProvider()),
            null!, null!, TestUser.Create(true), NoAudit, new ScheduleDefinitionValidator(), mapper)
        {
            ControllerContext = new ControllerContext { HttpContext = new DefaultHttpContext() },
        };

        // The refused expression has only four fields and a first field of 61, beyond the 0 to 59
        // minute range. The accepted one is a standard five-field expression for 03:00 every day.
        var refused = await controller.Create(new ScheduleDefinitionCreateRequest { Name = "v2-bad-cron", ScheduleMode = "Cron", CronExpression = "61 * * *" }, null);
        var created = await controller.Create(new ScheduleDefinitionCreateRequest { Name = "v2-nightly", ScheduleMode = "Cron", CronExpression = "0 3 * * *" }, null);
        // The search term matches both requested names, so a single listed item shows the refused
        // request stored nothing.
        var list = (ScheduleDefinitionListResponse)((OkObjectResult)await controller.List(new ScheduleDefinitionListRequest { SearchTerm = "v2-" })).Value!;

        Assert.IsType<BadRequestObjectResult>(refused);
        Assert.Equal("v2-nightly", ((ScheduleDefinitionDetailsResponse)((OkObjectResult)created).Value!).Name);
        var item = Assert.Single(list.Items);
        // For a Cron definition the list reports the cron expression itself in ExecutionTime.
        Assert.Equal(("v2-nightly", "Cron", "0 3 * * *"), (item.Name, item.ScheduleMode, item.ExecutionTime));
    }

    [Fact]
    public async Task TheSchedulerListNarrowsToTheAccessGroupAsked()
    {
        var factory = await FactoryAsync();
        var own = new AccessGroup { Name = "v2-schedulers-own" };
        var other = new AccessGroup { Name = "v2-schedulers-other" };
        var definition = new ScheduleDefinition { Name = "hourly-for-scheduler-list", ScheduleMode = ScheduleMode.Cron, CronExpression = "0 * * * *", CalendarStartTimes = "" };
        var workflow = new WorkflowSchema { Name = "workflow-for-scheduler-list", ActivitySequence = ActivitySequenceSerializer.Serialize(new ActivitySequenceModel()) };
        // The schedulers below need the ids of these rows, so they are inserted in a later
        // transaction, after this commit has filled in workflow, own and definition ids.
        await factory.RunInTransactionAsync(async db =>
        {
            db.Insert(workflow);
            db.Insert(own);
            db.Insert(other);
            db.Insert(definition);
            await db.CommitAsync();
        });
        await factory.RunInTransactionAsync(async db =>
        {
            db.Insert(new Scheduler { ScheduleDefinitionId = definition.Id, AccessGroupId = own.Id, WorkflowSchemaId = workflow.Id });
            // This scheduler belongs to the other group and has no workflow, so only the
            // AccessGroupId filter keeps it out of the list.
            db.Insert(new Scheduler { ScheduleDefinitionId = definition.Id, AccessGroupId = other.Id });
            await db.CommitAsync();
        });
        var mapper = new MapperConfiguration(c => c.AddProfile<SchedulerApiMappingProfile>()).CreateMapper();
        // Next execution time is stubbed to null, so the list can be built without any real
        // schedule calculation.
        var controller = new SchedulersApiNewController(new SchedulerListService(factory, TestUser.Create(true), new DateTimeProvider(),
                Fake<ISchedulerService>.With(new() { ["GetNextExecutionTimeAsync"] = _ => Task.FromResult<DateTime?>(null) })),
            null!, null!, null!, null!, TestUser.Create(true), NoAudit, null!, null!, mapper);

        var list = (SchedulerListResponse)((OkObjectResult)await controller.List(new SchedulerListRequest { AccessGroupId = own.Id })).Value!;

        var item = Assert.Single(list.Items);
        // The workflow name comes from the scheduler's linked schema, showing the list resolves
        // WorkflowSchemaId to the workflow.
        Assert.Equal((own.Id, "workflow-for-scheduler-list"), (item.AccessGroupId, item.WorkflowDefinition!.Name));
    }

    [Fact]
    public async Task AMailAccountThatAWorkflowSendsWithIsNotDeleted()
    {
        var factory = await FactoryAsync();
        var account = new MailAccountSettings { Name = "v2-used-account", CreatedOn = DateTime.UtcNow };
        await factory.RunInTransactionAsync(async db =>
        {
            db.Insert(account);
            await db.CommitAsync();
        });
        // The account is referenced only by id, inside a SendEmail activity's MailAccount selector
        // parameter in the serialized activity sequence. Delete has to find it there to refuse.
        var sequence = new ActivitySequenceModel
        {
            Activities = [new ActivityModel { Id = Guid.NewGuid(), Name = "SendEmail", Parameters =
                [new ActivityParameter.SelectorParameter<SelectorData.LongData>("MailAccount", true, ParameterSourceTypes.SmtpMailAccounts) { Value = new() { Value = account.Id } }] }],
        };
        await factory.RunInTransactionAsync(async db =>
        {
            db.Insert(new WorkflowSchema { Name = "v2-mailing-workflow", ActivitySequence = ActivitySequenceSerializer.Serialize(sequence), CreatedOn = DateTime.UtcNow });
            await db.CommitAsync();
        });
        var controller = new MailAccountsApiController(null!, new MailAccountListService(factory, TestUser.Create(true), null!),
            null!, null!, null!, null!, TestUser.Create(true), NoAudit, null!, null!);

        // The refusal surfaces as a thrown ReferencesFoundException, not as an error result from
        // the controller.
        var refusal = await Assert.ThrowsAsync<ReferencesFoundException>(() => controller.Delete(account.Id));

        // References holds one entry whose value maps ids to names, and that map must name the
        // workflow using the account.
        Assert.Contains("v2-mailing-workflow", ((Dictionary<long, string>)refusal.References.Values.Single()).Values);
        // The account row still exists after the refused delete.
        Assert.True(await factory.HasAnyAsync<MailAccountSettings>(m => m.Id == account.Id));
    }
}
