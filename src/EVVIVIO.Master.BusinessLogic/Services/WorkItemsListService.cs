/*
 * Pages, streams and fetches work items. Every query applies the same visibility rule: it keeps
 * items of definitions with no access group or with a group the user can see, and keeps everything
 * when the user's group set is null. ListAsync builds one database query with optional definition,
 * queue and item id filters, search, field filters, sorting and projection. StreamAsync reuses
 * ListAsync, while the id lookups apply the visibility rule themselves and load related entities.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Filters.Models.Paging;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.ViewModels.Lists;
using Microsoft.EntityFrameworkCore;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// Work items as the screens and APIs list them: only the items of the work definitions of the
/// current user's access groups (and of no group).
/// </summary>
public class WorkItemsListService : IWorkItemsListService
{
    /// <summary>
    /// UI filter and sort keys mapped to entity fields, e.g. EntryTime to CreationTime; Queue maps
    /// to the queue's name, while WorkQueue maps to its id.
    /// </summary>
    private static readonly Dictionary<string, string> Fields = new(StringComparer.OrdinalIgnoreCase)
    {
        ["WorkDefinition"] = "WorkDefinitionId",
        ["Queue"] = "WorkQueue.Name",
        ["WorkQueue"] = "WorkQueueId",
        ["Agent"] = "AgentId",
        ["EntryTime"] = "CreationTime",
        ["LastStartTime"] = "ExecutionStartTime",
        ["ProcessEndTime"] = "ExecutionEndTime",
        ["UserLaunch"] = "UserLaunchId",
    };

    private readonly IMasterDatabaseFactory _factory;
    private readonly IMasterUser _user;

    public WorkItemsListService(IMasterDatabaseFactory factory, IMasterUser user)
    {
        _factory = factory;
        _user = user;
    }

    public async Task<ListItemsResult<WorkItemListItem>> ListAsync(WorkItemFilter? filters, ListSortingModel[] sorters, int skip, int take)
    {
        var groups = await _user.VisibleGroupIdsAsync();
        return await _factory.QueryAsync<WorkItem, ListItemsResult<WorkItemListItem>>(q => q
            .Where(w => groups == null || w.WorkDefinition.AccessGroupId == null || groups.Contains(w.WorkDefinition.AccessGroupId))
            .Where(w => filters == null || filters.WorkDefinitionId == null || w.WorkDefinitionId == filters.WorkDefinitionId)
            .Where(w => filters == null || filters.WorkQueueId == null || w.WorkQueueId == filters.WorkQueueId)
            .Where(w => filters == null || filters.WorkItemId == null || w.Id == filters.WorkItemId)
            .Search(filters?.SearchTerm, w => w.WorkDefinition.Name, w => w.WorkQueue.Name, w => w.Agent!.Name, w => w.UserLaunchName, w => w.AgentVersion)
            .Filter(filters, Fields)
            .Sort(sorters, "CreationTime", true, Fields)
            .Select(w => new WorkItemListItem
            {
                Id = w.Id,
                WorkDefinition = new WorkItemsListWorkDefinitionItem { Id = w.WorkDefinitionId, Name = w.WorkDefinition.Name },
                Queue = new WorkItemsListQueueItem { Id = w.WorkQueueId, Name = w.WorkQueue.Name },
                Agent = w.Agent == null ? null! : new WorkItemsListAgentItem { Id = w.Agent.Id, Name = w.Agent.Name },
                AgentVersion = w.AgentVersion,
                WorkStatus = w.WorkStatus,
                StartType = w.StartType,
                UserLaunch = new WorkItemsListUserLaunchItem { Id = w.UserLaunchId, Name = w.UserLaunchName },
                EntryTime = w.CreationTime,
                LastStartTime = w.ExecutionStartTime,
                ProcessEndTime = w.ExecutionEndTime,
            })
            .ToPageAsync(skip, take));
    }

    public async IAsyncEnumerable<WorkItemListItem> StreamAsync(WorkItemFilter? filters, ListSortingModel[] sorters)
    {
        // Loads the full list with skip and take of 0 before yielding anything.
        foreach (var item in (await ListAsync(filters, sorters, 0, 0)).Items)
        {
            yield return item;
        }
    }

    /// <summary>
    /// Returns null when the item does not exist or is hidden from the user.
    /// </summary>
    public async Task<WorkItem?> GetByIdAsync(long id) => (await GetByIdsAsync([id])).SingleOrDefault();

    public async Task<List<WorkItem>> GetByIdsAsync(IEnumerable<long> ids)
    {
        var groups = await _user.VisibleGroupIdsAsync();
        // The ids are copied into a list once for the query; duplicate ids still return each item
        // only once.
        var list = ids.ToList();
        // Loads the definition, queue and agent together with each item.
        return await _factory.QueryAsync<WorkItem>(q => q
                .Where(w => list.Contains(w.Id))
                .Where(w => groups == null || w.WorkDefinition.AccessGroupId == null || groups.Contains(w.WorkDefinition.AccessGroupId))
                .ToListAsync(),
            q => q.Include(w => w.WorkDefinition).Include(w => w.WorkQueue).Include(w => w.Agent));
    }
}
