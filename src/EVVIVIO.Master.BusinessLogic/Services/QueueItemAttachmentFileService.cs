/*
 * Manages the files attached to data queue items. Each attachment row links a queue item to a
 * stored file by FileId. Adding a new file inserts the stored file and the row in one transaction;
 * attaching an existing file inserts only a row with the same FileId. Both add paths first go
 * through GetAttachableItemAsync, which loads the item and its attachments for the current user
 * and checks the item's status. Deleting removes the row, and removes the stored file only when no
 * other attachment still points at it.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Infrastructure.Exceptions;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using Microsoft.EntityFrameworkCore;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// Files attached to data queue items, kept as stored files; an attachment may share the stored
/// file of another, which is removed with the last attachment that uses it.
/// </summary>
public class QueueItemAttachmentFileService : IQueueItemAttachmentFileService
{
    private readonly IMasterDatabaseFactory _factory;
    private readonly IMasterUser _user;

    public QueueItemAttachmentFileService(IMasterDatabaseFactory factory, IMasterUser user)
    {
        _factory = factory;
        _user = user;
    }

    /// <summary>
    /// Null when the item isn't found. Otherwise the attachments are returned ordered by Id.
    /// </summary>
    public async Task<List<DataQueueItemAttachmentFile>?> GetAttachmentFilesAsync(long queueItemId) =>
        (await GetQueueItemAttachmentFilesAsync(queueItemId))?.AttachmentFiles.OrderBy(f => f.Id).ToList();

    public Task<DataQueueItem?> GetQueueItemAttachmentFilesAsync(long queueItemId) =>
        _factory.GetByIdAsync<DataQueueItem>(queueItemId, q => q.Include(i => i.Queue).Include(i => i.AttachmentFiles), _user);

    public async Task<long> AddFileToQueueItemAsync(long queueItemId, string fileName, Stream fileStream)
    {
        var item = await GetAttachableItemAsync(queueItemId);
        // Names are compared with their extension, by exact string equality.
        if (item.AttachmentFiles.Any(f => f.NameWithExtension == fileName))
        {
            throw new InvalidOperationException("QueueItem already contains a file with that name");
        }

        // "report.pdf" gives Name "report" and FileExtension "pdf". "notes" has no extension, so
        // FileExtension is null.
        var extension = Path.GetExtension(fileName);
        var attachment = new DataQueueItemAttachmentFile
        {
            DataQueueItemId = queueItemId,
            Name = Path.GetFileNameWithoutExtension(fileName),
            FileExtension = string.IsNullOrEmpty(extension) ? null : extension.TrimStart('.'),
        };
        await _factory.RunInTransactionAsync(async db =>
        {
            // The stored file is written in the same transaction as the attachment, and Size is
            // taken from its content's byte length.
            var file = await StoredFiles.InsertAsync(db, fileStream);
            attachment.FileId = file.Id;
            attachment.Size = file.Content.LongLength;
            db.Insert(attachment);
            await db.CommitAsync();
        });
        return attachment.Id;
    }

    public async Task<long> AttachExsistFileToQueueItemAsync(long queueItemId, long attachmentFileId)
    {
        var item = await GetAttachableItemAsync(queueItemId);
        // The source attachment may belong to any item the user can read.
        var existing = await _factory.GetByIdAsync<DataQueueItemAttachmentFile>(attachmentFileId, user: _user)
                       ?? throw new ItemNotFoundException($"Attachment file {attachmentFileId} not found");
        // Duplicates are checked by FileId, not by name, so this path allows two attachments with
        // the same name.
        if (item.AttachmentFiles.Any(f => f.FileId == existing.FileId))
        {
            throw new InvalidOperationException("QueueItem already contains a file with that Id");
        }

        // Name, extension and size are copied, and the new row points at the same FileId, so no
        // stored file is read or written.
        var attachment = new DataQueueItemAttachmentFile
        {
            DataQueueItemId = queueItemId,
            Name = existing.Name,
            FileExtension = existing.FileExtension,
            Size = existing.Size,
            FileId = existing.FileId,
        };
        await _factory.RunInTransactionAsync(async db =>
        {
            db.Insert(attachment);
            await db.CommitAsync();
        });
        return attachment.Id;
    }

    public Task DeleteAttachmentFileFromQueueItemAsync(long queueItemId, long attachmentFileId) =>
        _factory.RunInTransactionAsync(async db =>
        {
            // Both ids must match, so an attachment cannot be deleted through another item's id.
            var attachment = await db.FindAsync<DataQueueItemAttachmentFile>(f => f.Id == attachmentFileId && f.DataQueueItemId == queueItemId)
                             ?? throw new ItemNotFoundException($"Attachment file {attachmentFileId} of queue item {queueItemId} not found");
            db.Delete(attachment);
            // Excluding the attachment's own Id means the answer doesn't depend on whether this
            // query sees the pending delete. While another row shares the FileId, the stored file
            // is kept.
            if (!await _factory.HasAnyAsync<DataQueueItemAttachmentFile>(f => f.FileId == attachment.FileId && f.Id != attachment.Id, _user))
            {
                await StoredFiles.DeleteAsync(db, attachment.FileId);
            }

            await db.CommitAsync();
        });

    public async Task<(DataQueueItemAttachmentFile AttachmentFile, Stream FileStream)> DownloadAttachmentFileAsync(long queueItemId, long attachmentFileId)
    {
        // Both ids must match before the stored file is opened.
        var attachment = await _factory.QuerySingleAsync<DataQueueItemAttachmentFile>(
                             q => q.FirstOrDefaultAsync(f => f.Id == attachmentFileId && f.DataQueueItemId == queueItemId), user: _user)
                         ?? throw new ItemNotFoundException($"Attachment file {attachmentFileId} of queue item {queueItemId} not found");
        return (attachment, await StoredFiles.OpenAsync(_factory, attachment.FileId));
    }

    /// <summary>
    /// Files are attached only to an item being drafted or processed.
    /// </summary>
    private async Task<DataQueueItem> GetAttachableItemAsync(long queueItemId)
    {
        var item = await GetQueueItemAttachmentFilesAsync(queueItemId)
                   ?? throw new ItemNotFoundException($"Queue item {queueItemId} not found");
        // Any other status throws InvalidOperationException before anything is written.
        if (item.Status is not (QueueItemStatus.Draft or QueueItemStatus.Processing))
        {
            throw new InvalidOperationException("QueueItem must have a status 'Draft' or 'Processing'");
        }

        return item;
    }
}
