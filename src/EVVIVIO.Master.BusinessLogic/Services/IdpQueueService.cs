/*
 * Records each document sent to an IDP process as a queue item, recognises it at once with the
 * process's template, and hands finished results out one at a time by process name. AddItem stores
 * the item as Created before recognition and updates it afterwards, so a row exists while the
 * template runs. The status-based GetItem stamps ResultTakenDate inside a transaction, which is
 * how the queue keeps a result from being handed out twice.
 */
using System.Text.Json;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Infrastructure.Exceptions;
using EVVIVIO.Master.IDP.Core.Models.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// The queue of documents sent to IDP processes. A PDF page or a scanned image is recognized with
/// the process's template as it is queued.
/// </summary>
public class IdpQueueService : IIdpQueueService
{
    private readonly IMasterDatabaseFactory _database;
    private readonly IIdpTemplatesService _templates;
    private readonly ILogger<IdpQueueService> _logger;

    public IdpQueueService(IMasterDatabaseFactory database, IIdpTemplatesService templates, ILogger<IdpQueueService> logger)
    {
        _database = database;
        _templates = templates;
        _logger = logger;
    }

    public async Task<IdpQueueItem> AddItem(long processId, IdpFile file)
    {
        // An unknown process fails before anything is stored, so no queue item is left behind for
        // it.
        var process = await _database.GetByIdAsync<IdpProcess>(processId)
            ?? throw new ItemNotFoundException($"IDP process {processId} not found");
        var item = new IdpQueueItem
        {
            Guid = Guid.NewGuid(),
            ProcessId = processId,
            FileId = file.Id,
            Status = IdpQueueItemStatus.Created,
            CreatedDate = DateTime.UtcNow,
        };
        // Inserted first as Created; the later save with false updates this same instance instead
        // of adding a second row.
        await SaveAsync(item, true);
        try
        {
            var result = await _templates.ApplyTemplate(process.TemplateId, Path.GetExtension(file.FileName), file.Content);
            // A null result from ApplyTemplate counts as a failed recognition: status
            // CompleteWithError and no ResultJson.
            item.Status = result == null ? IdpQueueItemStatus.CompleteWithError : IdpQueueItemStatus.Complete;
            item.ResultJson = result == null ? null : JsonSerializer.Serialize(result);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Any failure other than cancellation is logged and recorded as CompleteWithError;
            // cancellation propagates and skips the final save, leaving the stored row at Created
            // with no FinishedDate.
            _logger.LogError(ex, "Recognition of IDP queue item {Guid} failed", item.Guid);
            item.Status = IdpQueueItemStatus.CompleteWithError;
        }

        item.FinishedDate = DateTime.UtcNow;
        await SaveAsync(item, false);
        return item;
    }

    public Task<IdpQueueItem?> GetItem(Guid queueItemGuid, CancellationToken cancellationToken)
        => _database.QuerySingleAsync<IdpQueueItem>(q => q.FirstOrDefaultAsync(i => i.Guid == queueItemGuid, cancellationToken), cancellationToken: cancellationToken);

    public Task<IdpQueueItem?> GetItem(long id, CancellationToken cancellationToken)
        => _database.GetByIdAsync<IdpQueueItem>(id, cancellationToken: cancellationToken);

    /// <summary>
    /// Takes the oldest untaken item of the named process in either of two statuses, for example
    /// Complete or CompleteWithError; returns null when none is waiting.
    /// </summary>
    public async Task<IdpQueueItem?> GetItem(IdpQueueItemStatus status, IdpQueueItemStatus alternativeStatus, CancellationToken cancellationToken, string processName)
    {
        IdpQueueItem? item = null;
        await _database.RunInTransactionAsync(async db =>
        {
            // The oldest finished result not taken yet; taking it makes the next call return the one after.
            item = await db.FindAsync<IdpQueueItem>(
                i => i.Process.Name == processName && (i.Status == status || i.Status == alternativeStatus) && i.ResultTakenDate == null,
                q => q.OrderBy(i => i.Id),
                cancellationToken);
            if (item != null)
            {
                item.ResultTakenDate = DateTime.UtcNow;
                // Committing only when an item was found keeps an empty poll from writing
                // anything.
                await db.CommitAsync(cancellationToken);
            }
        }, cancellationToken);
        return item;
    }

    private Task SaveAsync(IdpQueueItem item, bool insert) => _database.RunInTransactionAsync(async db =>
    {
        if (insert)
        {
            db.Insert(item);
        }
        else
        {
            db.Update(item);
        }

        await db.CommitAsync();
    });
}
