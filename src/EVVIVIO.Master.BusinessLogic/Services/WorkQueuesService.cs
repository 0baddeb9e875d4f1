/*
 * Lists, reads, creates, updates and deletes work queues through the database factory. Reads given
 * the current user are scoped to it, and each write first runs EnsureAccessAsync on the access
 * groups involved, then changes the queue and its licence links in one transaction. SetLicenses,
 * shared by create and update, makes the tracked links match an id list so that the following
 * commit saves them. ListAsync joins two queries, one for the queues and one for grouped item
 * counts, and StreamAsync reuses its result.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.Models;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.WorkQueues;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.BusinessLogic.Exceptions;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Exceptions;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Filters.Models.Paging;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Infrastructure.Exceptions;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.ViewModels.Lists;
using Microsoft.EntityFrameworkCore;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// Work queues the user's access groups allow, with the robot licences that serve them and the
/// counts of their waiting (new) and running work items. A queue that work definitions use is not deleted.
/// </summary>
public class WorkQueuesService : IWorkQueuesService
{
    /// <summary>
    /// Queries given _user are scoped to that user.
    /// </summary>
    private readonly IMasterDatabaseFactory _database;
    private readonly IMasterUser _user;

    public WorkQueuesService(IMasterDatabaseFactory database, IMasterUser user)
    {
        _database = database;
        _user = user;
    }

    /// <summary>
    /// The rows are built in memory (a queue list is short), then searched, filtered, sorted (by name by default) and paged.
    /// </summary>
    public async Task<ListItemsResult<WorkQueueListItem>> ListAsync(WorkQueueListFilter? filters, ListSortingModel[]? sorters = null, int skip = 0, int take = int.MaxValue)
    {
        // With no filter or no WorkQueueId, every queue in scope is loaded; otherwise only that
        // one. The access group and licences are included because the row mapping reads them.
        var queues = await _database.QueryAsync<WorkQueue>(q => q.Where(w => filters == null || filters.WorkQueueId == null || w.Id == filters.WorkQueueId).ToListAsync(),
            q => q.Include(w => w.AccessGroup).Include(w => w.WorkQueueRobotLicenses).ThenInclude(l => l.RobotLicense), _user);
        var ids = queues.Select(w => w.Id).ToList();
        // One grouped query counts the items of all loaded queues by queue and status, New and
        // InWork only, so the list costs two queries however many queues there are.
        var counts = await _database.QueryAsync<WorkItem, List<(long QueueId, WorkStatus Status, int Count)>>(async q => (await q
                .Where(i => ids.Contains(i.WorkQueueId) && (i.WorkStatus == WorkStatus.New || i.WorkStatus == WorkStatus.InWork))
                .GroupBy(i => new { i.WorkQueueId, i.WorkStatus })
                .Select(g => new { g.Key.WorkQueueId, g.Key.WorkStatus, Count = g.Count() })
                .ToListAsync())
            .Select(c => (c.WorkQueueId, c.WorkStatus, c.Count)).ToList());
        // Sums the matching rows and gives zero when none match. With rows (5, New, 3) and (5,
        // InWork, 1), Count(5, New) is 3 and Count(7, New) is 0.
        int Count(long queueId, WorkStatus status) => counts.Where(c => c.QueueId == queueId && c.Status == status).Sum(c => c.Count);
        return await queues.Select(w => new WorkQueueListItem
            {
                Id = w.Id,
                WorkQueueName = w.Name,
                WorkQueueDescription = w.Description!,
                WorkQueueType = w.Type,
                LicenseNames = w.WorkQueueRobotLicenses.Select(l => l.RobotLicense.DisplayName).ToList(),
                State = new QueueStateInfo { NewElementsCount = Count(w.Id, WorkStatus.New), ProcessingElementsCount = Count(w.Id, WorkStatus.InWork) },
                AccessGroup = w.AccessGroup == null ? null! : new IdNameItem(w.AccessGroup.Id, w.AccessGroup.Name),
                CreatedOn = w.CreatedOn,
                ModifiedOn = w.ModifiedOn,
            })
            .AsQueryable().SearchAll(filters).Filter(filters).Sort(sorters, nameof(WorkQueueListItem.WorkQueueName)).ToPageAsync(skip, take);
    }

    public async IAsyncEnumerable<WorkQueueListItem> StreamAsync(WorkQueueListFilter? filters, ListSortingModel[] sorters)
    {
        // The whole list is built before the first item is yielded.
        foreach (var item in (await ListAsync(filters, sorters, 0, 0)).Items)
        {
            yield return item;
        }
    }

    public async Task<WorkQueueModel?> GetAsync(long id)
    {
        // The query is given the current user, so null means there is no queue with that id in the
        // user's scope. Only the licence ids are needed, so the licences themselves are not
        // loaded.
        var queue = await _database.QuerySingleAsync<WorkQueue>(q => q.FirstOrDefaultAsync(w => w.Id == id), q => q.Include(w => w.WorkQueueRobotLicenses), _user);
        return queue == null
            ? null
            : new WorkQueueModel
            {
                Id = queue.Id,
                Name = queue.Name,
                Description = queue.Description,
                Type = queue.Type,
                AccessGroupId = queue.AccessGroupId,
                RobotLicensesIds = queue.WorkQueueRobotLicenses.Select(l => l.RobotLicenseId).ToList(),
            };
    }

    /// <exception cref="NotAuthorizedException">the user may not use the access group</exception>
    public async Task<long> CreateAsync(WorkQueueModelNew model)
    {
        // The access check runs before anything is written, so a refused user leaves no queue
        // behind.
        await EnsureAccessAsync(model.AccessGroupId);
        var queue = new WorkQueue { Name = model.Name, Description = model.Description, Type = model.Type, AccessGroupId = model.AccessGroupId, CreatedOn = DateTime.UtcNow };
        await _database.RunInTransactionAsync(async db =>
        {
            // The links SetLicenses adds hold the queue object, so the same commit saves them with
            // it. queue.Id is read only after that commit.
            db.Insert(queue);
            SetLicenses(queue, model.RobotLicensesIds);
            await db.CommitAsync();
        });
        return queue.Id;
    }

    /// <exception cref="NotAuthorizedException">the user may not change the queue or move it to the access group</exception>
    public async Task UpdateAsync(WorkQueueModelEdit model)
    {
        // GetAsync hides queues outside the user's scope. Checking both the current and the new
        // group stops a user from editing another group's queue or moving a queue into a group
        // they lack.
        var current = await GetAsync(model.Id) ?? throw new ItemNotFoundException($"Work queue {model.Id} not found");
        await EnsureAccessAsync(current.AccessGroupId);
        await EnsureAccessAsync(model.AccessGroupId);
        await _database.RunInTransactionAsync(async db =>
        {
            // The queue is loaded again inside the transaction, tracked with its licence links,
            // because SetLicenses compares against those links. It may have been deleted since the
            // check above.
            var queue = await db.FindAsync<WorkQueue>(w => w.Id == model.Id, q => q.Include(w => w.WorkQueueRobotLicenses))
                        ?? throw new ItemNotFoundException($"Work queue {model.Id} not found");
            queue.Name = model.Name;
            queue.Description = model.Description;
            queue.Type = model.Type;
            queue.AccessGroupId = model.AccessGroupId;
            queue.ModifiedOn = DateTime.UtcNow;
            SetLicenses(queue, model.RobotLicensesIds);
            await db.CommitAsync();
        });
    }

    /// <exception cref="NotAuthorizedException">the user may not change the queue</exception>
    /// <exception cref="ReferencesFoundException">work definitions use the queue (their names under <see cref="ReferenceType.Queue"/>)</exception>
    public async Task DeleteAsync(long id)
    {
        var current = await GetAsync(id) ?? throw new ItemNotFoundException($"Work queue {id} not found");
        await EnsureAccessAsync(current.AccessGroupId);
        // Only work definitions not marked deleted block the delete, and their ids and names go
        // into the exception.
        var users = await _database.QueryAsync<WorkDefinition, Dictionary<long, string>>(q => q.Where(d => d.WorkQueueId == id && !d.IsDeleted).ToDictionaryAsync(d => d.Id, d => d.Name));
        if (users.Count > 0)
        {
            throw new ReferencesFoundException(ReferenceType.Queue, users);
        }

        await _database.RunInTransactionAsync(async db =>
        {
            var queue = await db.FindAsync<WorkQueue>(w => w.Id == id, q => q.Include(w => w.WorkQueueRobotLicenses))
                        ?? throw new ItemNotFoundException($"Work queue {id} not found");
            db.Delete(queue);
            await db.CommitAsync();
        });
    }

    /// <summary>
    /// The queue's waiting (Pending: new) and running (Processing: in work) work items of the given statuses, oldest first.
    /// </summary>
    public async Task<IEnumerable<TaskQueueItemModelApiProjection>> ListTaskQueueItemsByStatusesAsync(long workQueueId, TaskQueueItemStatus[] statuses)
    {
        // Processing maps to InWork and every other status maps to New. Duplicates do no harm, and
        // an empty array finds nothing.
        var workStatuses = statuses.Select(s => s == TaskQueueItemStatus.Processing ? WorkStatus.InWork : WorkStatus.New).ToList();
        var items = await _database.QueryAsync<WorkItem, List<WorkItem>>(q => q
            .Where(i => i.WorkQueueId == workQueueId && workStatuses.Contains(i.WorkStatus))
            .OrderBy(i => i.CreationTime).ThenBy(i => i.Id).ToListAsync(), q => q.Include(i => i.WorkDefinition).Include(i => i.Agent));
        return items.Select(i => new TaskQueueItemModelApiProjection
        {
            TaskQueueItemId = i.Id,
            TaskId = i.WorkDefinitionId,
            TaskName = i.WorkDefinition.Name,
            TaskQueueItemStatus = i.WorkStatus == WorkStatus.InWork ? TaskQueueItemStatus.Processing : TaskQueueItemStatus.Pending,
            EntryTime = i.CreationTime,
            LastStartTime = i.ExecutionStartTime ?? default,
            AgentId = i.AgentId,
            AgentName = i.Agent?.Name,
        }).ToList();
    }

    /// <summary>
    /// Removes links whose ids are not listed, iterating a copy so the collection can change, then
    /// adds the missing ones. Existing links {1, 2} with ids {2, 3, 3} drop 1, keep 2 and add 3.
    /// Null ids drop every link.
    /// </summary>
    private static void SetLicenses(WorkQueue queue, IEnumerable<long>? licenseIds)
    {
        var ids = (licenseIds ?? []).Distinct().ToList();
        foreach (var link in queue.WorkQueueRobotLicenses.Where(l => !ids.Contains(l.RobotLicenseId)).ToList())
        {
            queue.WorkQueueRobotLicenses.Remove(link);
        }

        foreach (var id in ids.Except(queue.WorkQueueRobotLicenses.Select(l => l.RobotLicenseId)))
        {
            queue.WorkQueueRobotLicenses.Add(new WorkQueueRobotLicense { WorkQueue = queue, RobotLicenseId = id });
        }
    }

    /// <summary>
    /// Throws NotAuthorizedException when the user refuses the group, which may be null.
    /// SystemMasterUser never refuses.
    /// </summary>
    private async Task EnsureAccessAsync(long? accessGroupId)
    {
        if (!await _user.CheckAccessGroupAsync(accessGroupId))
        {
            throw new NotAuthorizedException($"No access to access group {accessGroupId}");
        }
    }
}
