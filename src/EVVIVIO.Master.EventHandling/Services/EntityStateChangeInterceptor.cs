/*
 * Watches EF Core saves and transactions to announce status changes of WorkItem, WorkflowHistory
 * and DataQueueItem entities. Before a save, Collect records the affected entities of each
 * DbContext in _changed. After a successful save, Saved moves them to _saved and publishes at once
 * when no transaction is open; otherwise TransactionCommitted publishes them. A failed save drops
 * _changed and a rollback drops _saved, so nothing is announced for changes that did not reach the
 * database. The entities, not their ids, are held until publishing, so ids the save assigns are
 * set when the messages are built.
 */
using System.Data.Common;
using System.Runtime.CompilerServices;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.EventHandling.Abstractions.Models.Messages;
using EVVIVIO.Master.EventHandling.Abstractions.Services.Internal;
using EVVIVIO.Master.Workflows.Core.Data.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Diagnostics;

namespace EVVIVIO.Master.EventHandling.Services;

/// <summary>
/// Publishes the state messages of work items, workflow runs and data queue items that are added
/// or whose status changes, once the change is in the database (after the save, or after the
/// commit of the transaction it was saved in).
/// </summary>
public sealed class EntityStateChangeInterceptor(
    InternalEventObservable<WorkStateChangedMessage> work,
    InternalEventObservable<WorkflowStateChangedMessage> workflows,
    InternalEventObservable<DataQueueStateChangedMessage> dataQueues) : SaveChangesInterceptor, IDbTransactionInterceptor
{
    /// <summary>
    /// Both tables are keyed weakly by DbContext, so a context that is collected takes its pending
    /// lists with it.
    /// </summary>
    private readonly ConditionalWeakTable<DbContext, List<object>> _changed = new();
    private readonly ConditionalWeakTable<DbContext, List<object>> _saved = new();

    public override InterceptionResult<int> SavingChanges(DbContextEventData eventData, InterceptionResult<int> result)
    {
        Collect(eventData.Context);
        return result;
    }

    public override ValueTask<InterceptionResult<int>> SavingChangesAsync(DbContextEventData eventData, InterceptionResult<int> result,
        CancellationToken cancellationToken = default)
    {
        Collect(eventData.Context);
        return ValueTask.FromResult(result);
    }

    public override int SavedChanges(SaveChangesCompletedEventData eventData, int result)
    {
        Saved(eventData.Context);
        return result;
    }

    public override ValueTask<int> SavedChangesAsync(SaveChangesCompletedEventData eventData, int result, CancellationToken cancellationToken = default)
    {
        Saved(eventData.Context);
        return ValueTask.FromResult(result);
    }

    /// <summary>
    /// Only _changed is dropped here. Entities from earlier successful saves in the same
    /// transaction stay in _saved until commit or rollback.
    /// </summary>
    public override void SaveChangesFailed(DbContextErrorEventData eventData) => Forget(eventData.Context, _changed);

    public override Task SaveChangesFailedAsync(DbContextErrorEventData eventData, CancellationToken cancellationToken = default)
    {
        Forget(eventData.Context, _changed);
        return Task.CompletedTask;
    }

    public void TransactionCommitted(DbTransaction transaction, TransactionEndEventData eventData) => Publish(eventData.Context);

    public Task TransactionCommittedAsync(DbTransaction transaction, TransactionEndEventData eventData, CancellationToken cancellationToken = default)
    {
        Publish(eventData.Context);
        return Task.CompletedTask;
    }

    public void TransactionRolledBack(DbTransaction transaction, TransactionEndEventData eventData) => Forget(eventData.Context, _saved);

    public Task TransactionRolledBackAsync(DbTransaction transaction, TransactionEndEventData eventData, CancellationToken cancellationToken = default)
    {
        Forget(eventData.Context, _saved);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Notes the entities whose status is new or changed; their ids are read after the save.
    /// </summary>
    private void Collect(DbContext? context)
    {
        if (context == null)
        {
            return;
        }

        // Example: a WorkItem loaded with WorkStatus A and changed to B is kept. One marked
        // modified but still holding A, as after Update on an unchanged entity, is skipped. Any
        // added WorkItem, WorkflowHistory or DataQueueItem is kept whatever its status.
        var changed = context.ChangeTracker.Entries()
            .Where(e => e.Entity switch
            {
                WorkItem => StatusChanged(e, nameof(WorkItem.WorkStatus)),
                WorkflowHistory => StatusChanged(e, nameof(WorkflowHistory.Status)),
                DataQueueItem => StatusChanged(e, nameof(DataQueueItem.Status)),
                _ => false,
            })
            .Select(e => e.Entity)
            .ToList();
        if (changed.Count > 0)
        {
            // AddOrUpdate replaces rather than merges, so only the entities of the current save
            // are held here.
            _changed.AddOrUpdate(context, changed);
        }
    }

    /// <summary>
    /// Added entities always count. A modified one counts only when its status property is flagged
    /// modified and the current value differs from the original, compared with object.Equals so
    /// that boxed enums compare by value.
    /// </summary>
    private static bool StatusChanged(EntityEntry entry, string property) => entry.State == EntityState.Added
        || (entry.State == EntityState.Modified && entry.Property(property).IsModified
            && !Equals(entry.Property(property).OriginalValue, entry.Property(property).CurrentValue));

    private void Saved(DbContext? context)
    {
        if (context == null || !_changed.TryGetValue(context, out var changed))
        {
            return;
        }

        _changed.Remove(context);
        // AddRange appends, so several saves inside one transaction add up in _saved until the
        // commit.
        _saved.GetOrCreateValue(context).AddRange(changed);
        // With no open transaction the save is already final, so the messages go out now;
        // otherwise they wait for TransactionCommitted.
        if (context.Database.CurrentTransaction == null)
        {
            Publish(context);
        }
    }

    private void Publish(DbContext? context)
    {
        if (context == null || !_saved.TryGetValue(context, out var saved))
        {
            return;
        }

        // The list is removed before publishing, so each entity is announced once even if Publish
        // runs again for this context.
        _saved.Remove(context);
        foreach (var entity in saved)
        {
            // The PublishAsync tasks are discarded, not awaited, so the interceptor returns
            // without waiting for the messages to be handled.
            _ = entity switch
            {
                WorkItem i => work.PublishAsync(new WorkStateChangedMessage(i.Id, i.WorkDefinitionId, i.WorkStatus)),
                WorkflowHistory h => workflows.PublishAsync(new WorkflowStateChangedMessage(h.Id, h.WorkflowSchemaId, h.Status)),
                DataQueueItem i => dataQueues.PublishAsync(new DataQueueStateChangedMessage(i.Id, i.DataQueueId, i.Status)),
                _ => Task.CompletedTask,
            };
        }
    }

    private static void Forget(DbContext? context, ConditionalWeakTable<DbContext, List<object>> table)
    {
        if (context != null)
        {
            table.Remove(context);
        }
    }
}
