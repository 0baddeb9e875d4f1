/*
 * Lists the activity log lines of workflow runs for a table. Every filter, sort path and projected
 * field reaches the workflow schema through the log's WorkflowInstance. ListAsync fetches access
 * group ids only for non-admins, filters inside one database query scope, then sorts through
 * Columns, pages and projects inline. Total counts the filtered query before sorting and paging.
 * StreamAsync calls ListAsync with a skip and take of zero and yields its items.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Filters.Models.Filters.Workflows;
using EVVIVIO.Master.Common.Filters.Models.Paging;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.ViewModels.Lists;
using EVVIVIO.Master.Workflows.Core.Data.Models;
using Microsoft.EntityFrameworkCore;

namespace EVVIVIO.Master.BusinessLogic.Services.Presentation;

/// <summary>
/// The activity log lines of the workflow runs of the user's access groups: by run (the filter's
/// instance), workflow ("WorkflowSchema") and user ("UserId") filters, search in workflow name,
/// activity name and comment, in the order the activities ran unless sorted otherwise.
/// </summary>
public class WorkflowLogListService : IWorkflowLogListService
{
    /// <summary>
    /// Column keys are matched regardless of case. "User" sorts by the instance's UserName and
    /// "StartType" by the instance's start type, not by fields on the log line.
    /// </summary>
    private static readonly Dictionary<string, string> Columns = new(StringComparer.OrdinalIgnoreCase)
    {
        ["WorkflowName"] = "WorkflowInstance.WorkflowSchema.Name", ["ActivityName"] = "ActivityName", ["User"] = "WorkflowInstance.UserName",
        ["StartType"] = "WorkflowInstance.StartType", ["StartTime"] = "StartTime", ["EndTime"] = "EndTime", ["Comment"] = "Comment",
    };

    private readonly IMasterDatabaseFactory _database;
    private readonly IMasterUser _user;

    public WorkflowLogListService(IMasterDatabaseFactory database, IMasterUser user)
    {
        _database = database;
        _user = user;
    }

    public async Task<ListItemsResult<WorkflowLogListItem>> ListAsync(WorkflowLogListFilter? filters, ListSortingModel[] sorters, int skip, int take)
    {
        // Null for admins, which leaves out the access group condition. Otherwise the group ids
        // are read once, before the query runs.
        var groups = _user.IsAdmin ? null : await _user.GetAccessGroupIdsAsync();
        return await _database.QueryAsync<WorkflowLog, ListItemsResult<WorkflowLogListItem>>(async q =>
        {
            var query = Filter(q, filters, groups);
            // By default lines are ordered by ascending StartTime, with Id breaking ties, which
            // puts activities in the order they ran.
            var rows = await query.Sort(sorters, Columns, "StartTime, Id").Page(skip, take).Select(l => new WorkflowLogListItem
            {
                Id = l.Id,
                WorkflowInstanceId = l.WorkflowInstanceId,
                WorkflowName = l.WorkflowInstance.WorkflowSchema.Name,
                IsWorkflowDeleted = l.WorkflowInstance.WorkflowSchema.IsDeleted,
                ActivityId = l.ActivityId,
                ActivityName = l.ActivityName,
                StartType = l.WorkflowInstance.StartType.ToString(),
                User = l.WorkflowInstance.UserName,
                StartTime = l.StartTime,
                EndTime = l.EndTime,
                Comment = l.Comment,
            }).ToListAsync();
            // Total is counted from the filtered query without sorting or paging.
            return new ListItemsResult<WorkflowLogListItem> { Items = rows, Total = await query.CountAsync() };
        });
    }

    public async IAsyncEnumerable<WorkflowLogListItem> StreamAsync(WorkflowLogListFilter? filters, ListSortingModel[] sorters)
    {
        var page = await ListAsync(filters, sorters, 0, 0);
        foreach (var item in page.Items)
        {
            yield return item;
        }
    }

    private static IQueryable<WorkflowLog> Filter(IQueryable<WorkflowLog> query, WorkflowLogListFilter? filters, List<long>? groups)
    {
        if (groups != null)
        {
            // A line is visible when its run's schema has no access group or has one of the user's
            // groups.
            query = query.Where(l => l.WorkflowInstance.WorkflowSchema.AccessGroupId == null || groups.Contains(l.WorkflowInstance.WorkflowSchema.AccessGroupId.Value));
        }

        // Restricts the list to the lines of a single run.
        if (filters?.WorkflowInstanceId is { } instanceId)
        {
            query = query.Where(l => l.WorkflowInstanceId == instanceId);
        }

        var schemas = filters.Ids("WorkflowSchema");
        if (schemas.Count > 0)
        {
            // The schema id is taken from the line's run, since the log line holds no schema id of
            // its own.
            query = query.Where(l => schemas.Contains(l.WorkflowInstance.WorkflowSchemaId));
        }

        // User ids are compared as strings with the run's UserId. When the list is not empty, runs
        // whose UserId is null do not match.
        var users = filters.Values("UserId");
        if (users.Count > 0)
        {
            query = query.Where(l => users.Contains(l.WorkflowInstance.UserId!));
        }

        // Searches the schema name, activity name and comment, each lower-cased first. Null
        // activity names and comments are skipped rather than matched.
        if (filters.Term() is { } term)
        {
            query = query.Where(l => l.WorkflowInstance.WorkflowSchema.Name.ToLower().Contains(term)
                                     || (l.ActivityName != null && l.ActivityName.ToLower().Contains(term))
                                     || (l.Comment != null && l.Comment.ToLower().Contains(term)));
        }

        return query;
    }
}
