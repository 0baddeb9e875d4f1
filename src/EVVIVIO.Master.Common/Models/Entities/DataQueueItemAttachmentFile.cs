using EVVIVIO.Master.Common.Models.Interfaces;

namespace EVVIVIO.Master.Common.Models.Entities;

public class DataQueueItemAttachmentFile : IEntity
{
    public long Id { get; set; }
    public long DataQueueItemId { get; set; }
    public DataQueueItem DataQueueItem { get; set; } = null!;
    public string Name { get; set; } = null!;
    public string? FileExtension { get; set; }
    public long Size { get; set; }

    /// <summary>
    /// The stored file (<see cref="StoredFile"/>); several attachments may share one.
    /// </summary>
    public Guid FileId { get; set; }

    /// <summary>
    /// The file type of the attachment is its extension.
    /// </summary>
    public string? FileType => FileExtension;

    public string NameWithExtension => string.IsNullOrEmpty(FileExtension) ? Name : $"{Name}.{FileExtension}";
}
