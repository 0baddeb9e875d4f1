/*
 * Lists workflow runs for a table. ListAsync looks up the caller's access groups before opening a
 * database query scope; admins get null, which removes the group restriction. Inside that scope
 * one filtered query is sorted through Columns, paged and projected with ToItem. Total is counted
 * from the same query without sorting or paging. StreamAsync calls ListAsync with a skip and take
 * of zero and yields the items it returns.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Filters.Models.Filters.Workflows;
using EVVIVIO.Master.Common.Filters.Models.Paging;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.ViewModels.Lists;
using EVVIVIO.Master.Workflows.Contracts.Models;
using EVVIVIO.Master.Workflows.Core.Data.Models;
using Microsoft.EntityFrameworkCore;

namespace EVVIVIO.Master.BusinessLogic.Services.Presentation;

/// <summary>
/// The runs of the workflows of the user's access groups: by workflow (the filter's schema or the
/// "WorkflowSchema" filter), status and start type filters, search in workflow name and message,
/// newest first unless sorted otherwise.
/// </summary>
public class WorkflowHistoryListService : IWorkflowHistoryListService
{
    /// <summary>
    /// Maps the list's column names, matched regardless of case, to the entity paths used for
    /// sorting. "Message" sorts by Comment and "WorkflowName" by the schema's name.
    /// </summary>
    private static readonly Dictionary<string, string> Columns = new(StringComparer.OrdinalIgnoreCase)
    {
        ["WorkflowName"] = "WorkflowSchema.Name", ["StartType"] = "StartType", ["Status"] = "Status",
        ["StartTime"] = "StartTime", ["EndTime"] = "EndTime", ["Message"] = "Comment",
    };

    private readonly IMasterDatabaseFactory _database;
    private readonly IMasterUser _user;

    public WorkflowHistoryListService(IMasterDatabaseFactory database, IMasterUser user)
    {
        _database = database;
        _user = user;
    }

    public async Task<ListItemsResult<WorkflowHistoryListItem>> ListAsync(WorkflowHistoryListFilter? filters, ListSortingModel[] sorters, int skip, int take)
    {
        // Access group ids are fetched once, before the query. A null list means Filter applies no
        // group restriction.
        var groups = _user.IsAdmin ? null : await _user.GetAccessGroupIdsAsync();
        return await _database.QueryAsync<WorkflowHistory, ListItemsResult<WorkflowHistoryListItem>>(async q =>
        {
            var query = Filter(q, filters, groups);
            // "StartTime descending, Id" is the order used when no sorter applies. Id breaks ties
            // between runs that started at the same time, so pages do not overlap.
            var rows = await query.Sort(sorters, Columns, "StartTime descending, Id").Page(skip, take).Select(ToItem).ToListAsync();
            // The count uses the unsorted, unpaged query, so Total is the number of all matching
            // runs, not just this page.
            return new ListItemsResult<WorkflowHistoryListItem> { Items = rows, Total = await query.CountAsync() };
        });
    }

    public async IAsyncEnumerable<WorkflowHistoryListItem> StreamAsync(WorkflowHistoryListFilter? filters, ListSortingModel[] sorters)
    {
        var page = await ListAsync(filters, sorters, 0, 0);
        foreach (var item in page.Items)
        {
            yield return item;
        }
    }

    /// <summary>
    /// Kept as an expression tree rather than a delegate, so Select stays on IQueryable and the
    /// projection becomes part of the database query.
    /// </summary>
    private static readonly System.Linq.Expressions.Expression<Func<WorkflowHistory, WorkflowHistoryListItem>> ToItem = h => new WorkflowHistoryListItem
    {
        Id = h.Id,
        WorkflowName = h.WorkflowSchema.Name,
        IsWorkflowDeleted = h.WorkflowSchema.IsDeleted,
        StartType = h.StartType.ToString(),
        Status = h.Status.ToString(),
        StartTime = h.StartTime,
        EndTime = h.EndTime,
        Message = h.Comment,
    };

    private static IQueryable<WorkflowHistory> Filter(IQueryable<WorkflowHistory> query, WorkflowHistoryListFilter? filters, List<long>? groups)
    {
        // Runs of schemas with no access group are visible to everyone. Other runs are visible
        // only when their schema's group is in the user's list.
        if (groups != null)
        {
            query = query.Where(h => h.WorkflowSchema.AccessGroupId == null || groups.Contains(h.WorkflowSchema.AccessGroupId.Value));
        }

        // This filter and the "WorkflowSchema" id filter both apply. When both are given, a run
        // must match both.
        if (filters?.WorkflowSchemaId is { } schemaId)
        {
            query = query.Where(h => h.WorkflowSchemaId == schemaId);
        }

        var schemas = filters.Ids("WorkflowSchema");
        if (schemas.Count > 0)
        {
            query = query.Where(h => schemas.Contains(h.WorkflowSchemaId));
        }

        // Values that don't parse are dropped. If none parse, the list is empty and no status
        // restriction applies: ["bogus"] lets every status through.
        var statuses = filters.Values("Status").Select(v => Enum.TryParse<WorkflowStatuses>(v, out var s) ? s : (WorkflowStatuses?)null).OfType<WorkflowStatuses>().ToList();
        if (statuses.Count > 0)
        {
            query = query.Where(h => statuses.Contains(h.Status));
        }

        // Start types are parsed the same way; unparsable values are dropped, and an empty result
        // means no restriction.
        var startTypes = filters.Values("StartType").Select(v => Enum.TryParse<WorkflowStartTypes>(v, out var s) ? s : (WorkflowStartTypes?)null).OfType<WorkflowStartTypes>().ToList();
        if (startTypes.Count > 0)
        {
            query = query.Where(h => startTypes.Contains(h.StartType));
        }

        // The name and comment are lower-cased before Contains, so the match ignores case only
        // when term is lower case too. A null comment never matches.
        if (filters.Term() is { } term)
        {
            query = query.Where(h => h.WorkflowSchema.Name.ToLower().Contains(term) || (h.Comment != null && h.Comment.ToLower().Contains(term)));
        }

        return query;
    }
}
