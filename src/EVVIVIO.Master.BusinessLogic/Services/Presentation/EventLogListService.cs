/*
 * Lists event log entries. The user's visible groups are read first, and the rows are narrowed to
 * those groups in the query itself, not by passing the user. Search, filter, sort and paging then
 * run in the database. Without sorters, entries come newest first.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.Services.EventHandling;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Filters.Models.Paging;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.ViewModels.Lists;
using EVVIVIO.Master.EventHandling.Core.Data.Models;

namespace EVVIVIO.Master.BusinessLogic.Services.Presentation;

/// <summary>
/// The log of received events, newest first; a custom event is shown only to users of its type's
/// access group.
/// </summary>
public class EventLogListService : IEventLogListService
{
    private static readonly Dictionary<string, string> Fields = new(StringComparer.OrdinalIgnoreCase)
    {
        ["EventType"] = "CustomEventType.Name",
    };

    private readonly IMasterDatabaseFactory _database;
    private readonly IMasterUser _user;

    public EventLogListService(IMasterDatabaseFactory database, IMasterUser user)
    {
        _database = database;
        _user = user;
    }

    public async Task<ListItemsResult<EventLogListItem>> ListAsync(EventLogListFilter? filter, IEnumerable<ListSortingModel>? sorters, int skip, int take)
    {
        // A null group list means there is no restriction. System events, which have no custom
        // type, and custom types without an access group are shown to everyone.
        var groups = await _user.VisibleGroupIdsAsync();
        return await _database.QueryAsync<EventLog, ListItemsResult<EventLogListItem>>(q => q
            .Where(l => groups == null || l.CustomEventType == null || l.CustomEventType.AccessGroupId == null || groups.Contains(l.CustomEventType.AccessGroupId))
            .Search(filter?.SearchTerm, l => l.CustomEventType!.Name, l => l.SystemEventTypeName, l => l.Error)
            .Filter(filter, Fields)
            .Sort(sorters, "CreatedOn", true, Fields)
            .Select(l => new EventLogListItem
            {
                Id = l.Id,
                EventType = l.CustomEventType != null ? l.CustomEventType.Name : l.SystemEventTypeName!,
                Status = l.Status.ToString(),
                CreatedOn = l.CreatedOn,
            })
            .ToPageAsync(skip, take));
    }
}
