/*
 * Lists event subscriptions and switches them on and off. ListAsync runs one paged, user-scoped
 * query, then rewrites two text fields of each item on the page in memory: numeric status codes
 * become enum names chosen by the message type, and handler types get their screen names.
 * SetStatusAsync first checks that the user can see the subscription, then changes it inside a
 * transaction that only commits when the state actually changes.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.Services.EventHandling;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Filters.Models.Paging;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Infrastructure.Exceptions;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.ViewModels.Lists;
using EVVIVIO.Master.EventHandling.Abstractions.Enums;
using EVVIVIO.Master.EventHandling.Core.Data.Models;
using EVVIVIO.Master.Workflows.Contracts.Models;
using Microsoft.EntityFrameworkCore;

namespace EVVIVIO.Master.BusinessLogic.Services.Presentation;

/// <summary>
/// Event subscriptions of the user's access groups (narrowed further to the filter's allowed
/// groups when it names them), and switching them on and off.
/// </summary>
public class EventSubscriptionListService : IEventSubscriptionListService
{
    /// <summary>
    /// AccessGroup filters by id and EventType by the message name. Sorting copies this map and
    /// replaces AccessGroup with the group name.
    /// </summary>
    private static readonly Dictionary<string, string> Fields = new(StringComparer.OrdinalIgnoreCase)
    {
        ["AccessGroup"] = "AccessGroupId",
        ["EventType"] = "InternalEventMessageName",
    };

    private readonly IMasterDatabaseFactory _database;
    private readonly IMasterUser _user;

    public EventSubscriptionListService(IMasterDatabaseFactory database, IMasterUser user)
    {
        _database = database;
        _user = user;
    }

    public async Task<ListItemsResult<EventSubscriptionListItem>> ListAsync(EventSubscriptionListFilter? filter, IEnumerable<ListSortingModel>? sorters,
        int skip, int take, CancellationToken cancellationToken = default)
    {
        // A null list means no narrowing. The ids are widened to long? so Contains can compare
        // them with the nullable AccessGroupId.
        var allowed = filter?.AllowedAccessGroupIds?.Select(id => (long?)id).ToList();
        // This flag matters only when allowed groups are given. It then also admits subscriptions
        // that have no access group.
        var withoutGroup = filter?.IncludeSubscriptionsWithoutAccessGroup ?? false;
        var page = await _database.QueryAsync<EventSubscription, ListItemsResult<EventSubscriptionListItem>>(q => q
                .Where(s => allowed == null || allowed.Contains(s.AccessGroupId) || (withoutGroup && s.AccessGroupId == null))
                .Search(filter?.SearchTerm, s => s.Name, s => s.Description, s => s.Author)
                .Filter(filter, Fields)
                .Sort(sorters, "Name", false, new Dictionary<string, string>(Fields, StringComparer.OrdinalIgnoreCase) { ["AccessGroup"] = "AccessGroup.Name" })
                .Select(s => new EventSubscriptionListItem
                {
                    Id = s.Id,
                    Name = s.Name,
                    Description = s.Description!,
                    IsActive = s.IsActive,
                    Author = s.Author!,
                    AccessGroup = s.AccessGroup != null ? s.AccessGroup.Name : null!,
                    CreatedOn = s.CreatedOn,
                    ModifiedOn = s.ModifiedOn,
                    EventType = s.InternalEventMessageName,
                    ObservableEntityId = s.ObservableEntityId.ToString()!,
                    ObservableEntityStatusName = s.ObservableEntityStatus.ToString()!,
                    HandlerType = s.HandlerType.ToString(),
                    HandlerEntityId = s.ActionEntityId.ToString()!,
                })
                .ToPageAsync(skip, take),
            user: _user, cancellationToken: cancellationToken);
        foreach (var item in page.Items)
        {
            // This runs only on the items of the returned page, after paging.
            item.ObservableEntityStatusName = StatusName(item.EventType, item.ObservableEntityStatusName);
            // WorkItem and Workflow handlers get the screen names StartWorkItem and StartWorkflow,
            // and other handler types keep their enum names.
            item.HandlerType = item.HandlerType switch
            {
                nameof(EventHandlerTypes.WorkItem) => "StartWorkItem",
                nameof(EventHandlerTypes.Workflow) => "StartWorkflow",
                _ => item.HandlerType,
            };
        }

        return page;
    }

    /// <summary>
    /// The name of a status code in the status enum of the message's entity.
    /// </summary>
    private static string StatusName(string messageName, string? code) => !int.TryParse(code, out var value) ? code! : messageName switch
    {
        "WorkStateChangedMessage" => ((WorkStatus)value).ToString(),
        "WorkflowStateChangedMessage" => ((WorkflowStatuses)value).ToString(),
        "DataQueueStateChangedMessage" => ((DataQueueStatus)value).ToString(),
        _ => code,
    };

    public async IAsyncEnumerable<EventSubscriptionListItem> StreamAsync(EventSubscriptionListFilter? filter, IEnumerable<ListSortingModel>? sorters)
    {
        // The whole list is built by one ListAsync call before the first item is yielded, with
        // skip and take both 0.
        foreach (var item in (await ListAsync(filter, sorters, 0, 0)).Items)
        {
            yield return item;
        }
    }

    public async Task SetStatusAsync(long id, bool isActive, CancellationToken cancellationToken = default)
    {
        // Visibility is checked with the user, because the lookup inside the transaction does not
        // pass it.
        if (!await _database.HasAnyAsync<EventSubscription>(s => s.Id == id, _user, cancellationToken))
        {
            throw new ItemNotFoundException($"Event subscription {id} not found");
        }

        await _database.RunInTransactionAsync(async db =>
        {
            var subscription = await db.FindAsync<EventSubscription>(s => s.Id == id, cancellationToken: cancellationToken)
                               ?? throw new ItemNotFoundException($"Event subscription {id} not found");
            // When the state is unchanged, the method returns without touching ModifiedOn or
            // committing.
            if (subscription.IsActive == isActive)
            {
                return;
            }

            subscription.IsActive = isActive;
            subscription.ModifiedOn = DateTime.UtcNow;
            await db.CommitAsync(cancellationToken);
        }, cancellationToken);
    }
}
