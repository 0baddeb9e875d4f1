/*
 * Pages and streams work item logs in one database query. The query applies access group
 * visibility, the optional work item id, a search over message, definition name and agent name,
 * field filters and sorting, then projects each log to a list item. Logs of definitions without an
 * access group are always shown, and when the user's visible group set is null, every log is
 * shown.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Filters.Models.Paging;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.ViewModels.Lists;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// Work item logs, restricted to the work definitions of the current user's access groups.
/// </summary>
public class WorkItemLogListService : IWorkItemLogListService
{
    /// <summary>
    /// Filter and sort keys mapped to paths through the log's work item, e.g. Project filters on
    /// the definition's ProjectId.
    /// </summary>
    private static readonly Dictionary<string, string> Fields = new(StringComparer.OrdinalIgnoreCase)
    {
        ["WorkDefinition"] = "WorkItem.WorkDefinitionId",
        ["Project"] = "WorkItem.WorkDefinition.ProjectId",
        ["Agent"] = "WorkItem.AgentId",
    };

    private readonly IMasterDatabaseFactory _factory;
    private readonly IMasterUser _user;

    public WorkItemLogListService(IMasterDatabaseFactory factory, IMasterUser user)
    {
        _factory = factory;
        _user = user;
    }

    public async Task<ListItemsResult<WorkItemLogListItem>> ListAsync(WorkItemLogListFilter? filters, ListSortingModel[] sorters, int skip, int take)
    {
        var groups = await _user.VisibleGroupIdsAsync();
        return await _factory.QueryAsync<WorkItemLog, ListItemsResult<WorkItemLogListItem>>(q => q
            .Where(l => groups == null || l.WorkItem.WorkDefinition.AccessGroupId == null || groups.Contains(l.WorkItem.WorkDefinition.AccessGroupId))
            .Where(l => filters == null || filters.WorkItemId == null || l.WorkItemId == filters.WorkItemId)
            .Search(filters?.SearchTerm, l => l.Message, l => l.WorkItem.WorkDefinition.Name, l => l.WorkItem.Agent!.Name)
            .Filter(filters, Fields)
            .Sort(sorters, "Time", true, Fields)
            .Select(l => new WorkItemLogListItem
            {
                Id = l.Id,
                Level = l.Level,
                Time = l.Time,
                Message = l.Message,
                WorkDefinition = new IdNameItem(l.WorkItem.WorkDefinitionId, l.WorkItem.WorkDefinition.Name),
                Project = new IdNameItem(l.WorkItem.WorkDefinition.ProjectId, l.WorkItem.WorkDefinition.Project.Name),
                Agent = new IdNameItem(l.WorkItem.AgentId, l.WorkItem.Agent != null ? l.WorkItem.Agent.Name : null),
                WorkItemId = l.WorkItemId,
            })
            .ToPageAsync(skip, take));
    }

    public async IAsyncEnumerable<WorkItemLogListItem> StreamAsync(WorkItemLogListFilter? filters, ListSortingModel[] sorters)
    {
        // The stream takes the whole list through ListAsync with skip and take of 0, then yields
        // it item by item.
        foreach (var item in (await ListAsync(filters, sorters, 0, 0)).Items)
        {
            yield return item;
        }
    }
}
