/*
 * Manages event subscriptions as the current user sees them. Reads go through the database factory
 * with the user, so a subscription outside the user's access groups looks absent. Create, update
 * and delete run their writes in a transaction, ask the event bus to reload its subscriptions, and
 * then return the fresh record. Entity ids travel as strings in the models and are stored as
 * nullable longs, and the handler configuration travels as a dictionary and is stored as JSON
 * text.
 */
using System.Linq.Expressions;
using System.Text.Json;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Infrastructure.Exceptions;
using EVVIVIO.Master.EventHandling.Abstractions.Enums;
using EVVIVIO.Master.EventHandling.Abstractions.Models;
using EVVIVIO.Master.EventHandling.Abstractions.Services;
using EVVIVIO.Master.EventHandling.Core.Data.Models;
using Master.Common;
using Microsoft.EntityFrameworkCore;

namespace EVVIVIO.Master.EventHandling.Services;

/// <summary>
/// Event subscriptions of the user's access groups. The handler configuration is stored as JSON
/// (read back with JsonElement values); every change reloads the event bus's subscriptions.
/// </summary>
public class EventSubscriptionService(
    IMasterDatabaseFactory databaseFactory,
    IEventBus eventBus,
    IMasterUser user,
    IDateTimeProvider dateTimeProvider) : IEventSubscriptionService
{
    /// <summary>
    /// Throws ItemNotFoundException both for a missing id and for one the user's access groups
    /// hide; the access group is loaded only for its name.
    /// </summary>
    public async Task<EventSubscriptionModelEdit> GetByIdAsync(long id, CancellationToken cancellationToken = default)
    {
        var subscription = await databaseFactory.GetByIdAsync<EventSubscription>(id, q => q.Include(s => s.AccessGroup), user, cancellationToken)
                           ?? throw new ItemNotFoundException($"Event subscription {id} not found");
        return new EventSubscriptionModelEdit
        {
            Id = subscription.Id,
            Name = subscription.Name,
            Description = subscription.Description,
            InternalEventMessageName = subscription.InternalEventMessageName,
            HandlerType = subscription.HandlerType,
            ObservableEntityId = subscription.ObservableEntityId?.ToString(),
            ObservableEntityStatus = subscription.ObservableEntityStatus,
            ActionEntityId = subscription.ActionEntityId?.ToString(),
            HandlerConfiguration = Deserialize(subscription.HandlerConfiguration),
            IsActive = subscription.IsActive,
            AccessGroupId = subscription.AccessGroupId,
            AccessGroupName = subscription.AccessGroup?.Name,
            CreatedOn = subscription.CreatedOn,
            CreatedBy = subscription.Author ?? string.Empty,
            ModifiedOn = subscription.ModifiedOn,
        };
    }

    /// <summary>
    /// Ids that don't parse as a long, such as "abc" or an empty string, are stored as null rather
    /// than rejected, and a null configuration is stored as {}.
    /// </summary>
    public async Task<EventSubscriptionModelEdit> CreateAsync(EventSubscriptionModelNew model, CancellationToken cancellationToken = default)
    {
        var subscription = new EventSubscription
        {
            Name = model.Name,
            Description = model.Description,
            InternalEventMessageName = model.InternalEventMessageName,
            HandlerType = model.HandlerType,
            ObservableEntityId = ToId(model.ObservableEntityId),
            ObservableEntityStatus = model.ObservableEntityStatus,
            ActionEntityId = ToId(model.ActionEntityId),
            HandlerConfiguration = JsonSerializer.Serialize(model.HandlerConfiguration ?? new()),
            IsActive = model.IsActive,
            AccessGroupId = model.AccessGroupId,
            Author = user.Login,
            CreatedOn = dateTimeProvider.Now,
        };
        // The unit of work's context tracks the new object, so the Id assigned on save is on
        // subscription when it is read back below.
        await databaseFactory.RunInTransactionAsync(async db =>
        {
            db.Insert(subscription);
            await db.CommitAsync(cancellationToken);
        }, cancellationToken);
        // The bus reloads only after the commit, so it sees the new row; if the reload throws, the
        // subscription is already saved.
        await eventBus.RefreshInternalSubscriptionsAsync(cancellationToken);
        // Reading back applies the user's access groups, so the returned model is produced only
        // when the new row is visible to this user.
        return await GetByIdAsync(subscription.Id, cancellationToken);
    }

    public async Task<EventSubscriptionModelEdit> UpdateAsync(EventSubscriptionModelEdit model, CancellationToken cancellationToken = default)
    {
        // Called only for its access check: it throws when the user can't see the record, whereas
        // the lookup inside the transaction below is not filtered by user.
        await GetByIdAsync(model.Id, cancellationToken);
        await databaseFactory.RunInTransactionAsync(async db =>
        {
            // Loaded tracked, so CommitAsync saves the assignments below without a call to Update;
            // Author and CreatedOn are left as they were.
            var subscription = await db.FindAsync<EventSubscription>(s => s.Id == model.Id, cancellationToken: cancellationToken)
                               ?? throw new ItemNotFoundException($"Event subscription {model.Id} not found");
            subscription.Name = model.Name;
            subscription.Description = model.Description;
            subscription.InternalEventMessageName = model.InternalEventMessageName;
            subscription.HandlerType = model.HandlerType;
            subscription.ObservableEntityId = ToId(model.ObservableEntityId);
            subscription.ObservableEntityStatus = model.ObservableEntityStatus;
            subscription.ActionEntityId = ToId(model.ActionEntityId);
            subscription.HandlerConfiguration = JsonSerializer.Serialize(model.HandlerConfiguration ?? new());
            subscription.IsActive = model.IsActive;
            subscription.AccessGroupId = model.AccessGroupId;
            subscription.ModifiedOn = dateTimeProvider.Now;
            await db.CommitAsync(cancellationToken);
        }, cancellationToken);
        await eventBus.RefreshInternalSubscriptionsAsync(cancellationToken);
        return await GetByIdAsync(model.Id, cancellationToken);
    }

    /// <summary>
    /// Applies the same access check as UpdateAsync before deleting, then reloads the bus once the
    /// delete is committed.
    /// </summary>
    public async Task DeleteAsync(long id, CancellationToken cancellationToken = default)
    {
        await GetByIdAsync(id, cancellationToken);
        await databaseFactory.RunInTransactionAsync(async db =>
        {
            var subscription = await db.FindAsync<EventSubscription>(s => s.Id == id, cancellationToken: cancellationToken)
                               ?? throw new ItemNotFoundException($"Event subscription {id} not found");
            db.Delete(subscription);
            await db.CommitAsync(cancellationToken);
        }, cancellationToken);
        await eventBus.RefreshInternalSubscriptionsAsync(cancellationToken);
    }

    /// <summary>
    /// Maps id to name for every subscription that matches UsesEntity, across all access groups,
    /// because no user is given.
    /// </summary>
    public Task<Dictionary<long, string>> ListSubscriptionsByUsedEntityIdAsync(long entityId, string messageName, EventHandlerTypes? handlerType = null) =>
        databaseFactory.QueryAsync<EventSubscription, Dictionary<long, string>>(q => q
            .Where(UsesEntity(entityId, messageName, handlerType))
            .ToDictionaryAsync(s => s.Id, s => s.Name));

    /// <summary>
    /// A subscription uses the entity when it observes it or, where a handler type is named, when
    /// its handler of that type starts it.
    /// </summary>
    public static Expression<Func<EventSubscription, bool>> UsesEntity(long entityId, string messageName, EventHandlerTypes? handlerType) =>
        s => s.InternalEventMessageName == messageName && s.ObservableEntityId == entityId
             || handlerType != null && s.HandlerType == handlerType && s.ActionEntityId == entityId;

    /// <summary>
    /// Blank text or JSON null gives an empty dictionary rather than null.
    /// </summary>
    private static Dictionary<string, object> Deserialize(string json) =>
        string.IsNullOrWhiteSpace(json) ? new() : JsonSerializer.Deserialize<Dictionary<string, object>>(json) ?? new();

    /// <summary>
    /// Null, empty or non-numeric text becomes null, while "42" and " 42 " both become 42 because
    /// surrounding whitespace is allowed.
    /// </summary>
    private static long? ToId(string? id) => long.TryParse(id, out var value) ? value : null;
}
