/*
 * Tests list filtering by access group, project version rules and queue item cloning. It also
 * holds the helpers that other test classes import with a static using: WorkEvents, a data event
 * hub fake, and TestUser, a DispatchProxy that answers IMasterUser calls. InitializeAsync is
 * called once per test. InsertAsync then commits one entity graph per transaction.
 */
using System.Reflection;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.DataQueueItems;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.RpaProjects;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.BusinessLogic.Exceptions.DataQueueItems;
using EVVIVIO.Master.BusinessLogic.Exceptions.Project;
using EVVIVIO.Master.BusinessLogic.Services;
using EVVIVIO.Master.BusinessLogic.Services.Presentation;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.Services.Abstractions;
using Master.Tests.Api;
using Microsoft.Extensions.DependencyInjection;

namespace Master.Tests.Services;

[Collection("Database")]
public class WorkTests(DatabaseFixture fixture)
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
    public async Task WorkItemListShowsOnlyItemsOfTheUsersAccessGroups()
    {
        await InitializeAsync();
        var mine = new AccessGroup { Name = "wi-mine" };
        var other = new AccessGroup { Name = "wi-other" };
        var queue = new WorkQueue { Name = "wi-queue" };
        var project = new RpaProject { Name = "wi-project" };
        var visible = await InsertAsync(new WorkItem { WorkQueue = queue, WorkDefinition = new WorkDefinition { Name = "wi-mine", Project = project, AccessGroup = mine } });
        // The second item reuses the queue and project by id after the first insert saved them, so
        // both items share one queue for the filter.
        var hidden = await InsertAsync(new WorkItem { WorkQueueId = queue.Id, WorkDefinition = new WorkDefinition { Name = "wi-other", ProjectId = project.Id, AccessGroup = other } });
        var filter = new WorkItemFilter { WorkQueueId = queue.Id };

        var forUser = await new WorkItemsListService(Factory, TestUser.Create(false, mine.Id)).ListAsync(filter, [], 0, 10);
        // The admin asks for a page of one item; Total still counts both matching items.
        var forAdmin = await new WorkItemsListService(Factory, TestUser.Create(true)).ListAsync(filter, [], 0, 1);

        Assert.Equal([visible.Id], forUser.Items.Select(i => i.Id));
        Assert.Equal(1, forUser.Total);
        Assert.Single(forAdmin.Items);
        Assert.Equal(2, forAdmin.Total);
        // GetByIdAsync applies the same filter and returns null for an item of another group.
        Assert.Null(await new WorkItemsListService(Factory, TestUser.Create(false, mine.Id)).GetByIdAsync(hidden.Id));
    }

    [Fact]
    public async Task TheActiveProjectVersionCannotBeDeleted()
    {
        await InitializeAsync();
        var service = new ProjectListService(Factory, TestUser.Create(true));
        var projectId = (await service.CreateAsync(new ProjectModelNew { ProjectName = "active-version", Version = "1.0.0", FileStream = new MemoryStream([1, 2, 3]) }))!.Value;
        var second = await service.UploadVersionAsync(new ProjectVersionModel { ProjectId = projectId, Version = "1.1.0", FileStream = new MemoryStream([4]) });
        // The first version is still active after the second upload, so uploading a version does
        // not switch the active one.
        var first = (await service.GetByIdAsync(projectId)).ActiveVersion!;

        await Assert.ThrowsAsync<ActiveVersionDeleteException>(() => service.DeleteVersionByIdAsync(first.Id));
        // 1.0.5 is above the active 1.0.0 but below 1.1.0, so a new version must exceed the
        // highest existing version, not the active one.
        await Assert.ThrowsAsync<VersionMustBeHigherException>(() =>
            service.UploadVersionAsync(new ProjectVersionModel { ProjectId = projectId, Version = "1.0.5", FileStream = new MemoryStream([5]) }));
        await service.SetActiveVersionAsync(projectId, second.Id);
        await service.DeleteVersionByIdAsync(first.Id);

        // The file is looked up by version string and holds the bytes of that upload.
        var stream = await new ProjectService(Factory).GetFileAsync(projectId, "1.1.0");
        Assert.Equal([4], ((MemoryStream)stream).ToArray());
        Assert.Equal([second.Id], (await service.GetByIdAsync(projectId)).ProjectVersions.Select(v => v.Id));
    }

    [Fact]
    public async Task AFinishedQueueItemIsClonedAsANewItemKeepingReferencesUnique()
    {
        await InitializeAsync();
        // UniqueStatuses holds the integer value of New, so references need to be unique only
        // among items in that status.
        var queue = new DataQueue { Name = "clone-queue", UseUniqueStrategy = true, UniqueStatuses = $"{(int)QueueItemStatus.New}" };
        var failed = await InsertAsync(new DataQueueItem { Queue = queue, Status = QueueItemStatus.Failed, Data = "{\"a\":1}", Reference = "ref-1", Priority = 2 });
        var waiting = await InsertAsync(new DataQueueItem { DataQueueId = queue.Id, Status = QueueItemStatus.New, Reference = "ref-2" });
        var service = new DataQueueItemsService(Factory, TestUser.Create(true));

        // The clone is New with the original's data and reference, and takes the given priority (5
        // instead of 2).
        var cloneId = await service.CloneQueueItemAsync(new DataQueueItemModelCloneV2 { OriginalDataQueueItemId = failed.Id, Priority = 5 });

        var clone = (await service.GetQueueItemAsync(cloneId))!;
        Assert.Equal((QueueItemStatus.New, "{\"a\":1}", "ref-1", 5, queue.Id), (clone.Status, clone.Data, clone.Reference, clone.Priority, clone.DataQueueId));
        Assert.Equal(QueueItemStatus.Failed, (await service.GetQueueItemAsync(failed.Id))!.Status);
        // A second clone of the failed item would add a second New item with reference ref-1, so
        // it is refused.
        await Assert.ThrowsAsync<DataQueueItemReferenceIsNotUniqueException>(() => service.CloneQueueItemAsync(failed.Id));
        // An item still in New status cannot be cloned.
        await Assert.ThrowsAsync<DataQueueItemStatusIsNotCloneableException>(() => service.CloneQueueItemAsync(waiting.Id));
    }

    /// <summary>
    /// The data event hub as the work services use it, noting the work state updates it is sent.
    /// </summary>
    public static IDataEventHubService WorkEvents(List<(string Name, object[] Args)>? sent = null) => Fake<IDataEventHubService>.With(new()
    {
        ["WorkDefinitionStatusUpdateAsync"] = a => { sent?.Add(("WorkDefinitionStatusUpdate", a)); return Task.CompletedTask; },
        ["WorkQueuesStatusUpdateAsync"] = a => { sent?.Add(("WorkQueuesStatusUpdate", a)); return Task.CompletedTask; },
    });

    /// <summary>
    /// The signed-in user as the services see it: administrator or member of the given access groups.
    /// </summary>
    public class TestUser : DispatchProxy
    {
        /// <summary>
        /// Fields are set after construction, because DispatchProxy.Create builds the proxy itself
        /// through its parameterless constructor.
        /// </summary>
        private bool _admin;
        private List<long> _groups = [];

        public static IMasterUser Create(bool admin, params long[] groups)
        {
            // The returned object implements IMasterUser and forwards every call to Invoke; the
            // cast to TestUser gives access to the fields.
            var user = Create<IMasterUser, TestUser>();
            var proxy = (TestUser)(object)user;
            proxy._admin = admin;
            proxy._groups = [.. groups];
            return user;
        }

        /// <summary>
        /// Property getters arrive as get_ methods. Any member not listed throws
        /// NotSupportedException with its name. CheckAccessGroupAsync allows admins, a null id, or
        /// a listed group: Create(false, 5) allows 5 and null but not 6.
        /// </summary>
        protected override object? Invoke(MethodInfo? method, object?[]? args) => method!.Name switch
        {
            "get_IsAdmin" => _admin,
            "get_Id" => "tester-id",
            "get_Login" => "tester",
            "GetAccessGroupIdsAsync" => Task.FromResult(_groups),
            "CheckAccessGroupAsync" => Task.FromResult(_admin || args![0] == null || _groups.Contains((long)args[0]!)),
            _ => throw new NotSupportedException(method.Name),
        };
    }
}
