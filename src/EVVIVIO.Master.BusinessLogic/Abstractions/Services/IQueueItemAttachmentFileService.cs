using EVVIVIO.Master.Common.Models.Entities;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

public interface IQueueItemAttachmentFileService
{
    Task<List<DataQueueItemAttachmentFile>?> GetAttachmentFilesAsync(long queueItemId);

    /// <summary>
    /// The queue item with its attachment files and its queue.
    /// </summary>
    Task<DataQueueItem?> GetQueueItemAttachmentFilesAsync(long queueItemId);

    /// <summary>
    /// Stores the file and attaches it to the queue item; returns the id of the attachment file.
    /// </summary>
    Task<long> AddFileToQueueItemAsync(long queueItemId, string fileName, Stream fileStream);

    /// <summary>
    /// Attaches an already stored file to the queue item; returns the id of the attachment file.
    /// </summary>
    Task<long> AttachExsistFileToQueueItemAsync(long queueItemId, long attachmentFileId);

    Task DeleteAttachmentFileFromQueueItemAsync(long queueItemId, long attachmentFileId);

    Task<(DataQueueItemAttachmentFile AttachmentFile, Stream FileStream)> DownloadAttachmentFileAsync(long queueItemId, long attachmentFileId);
}
