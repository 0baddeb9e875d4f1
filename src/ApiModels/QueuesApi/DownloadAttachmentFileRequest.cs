using System.ComponentModel.DataAnnotations;

namespace Master.ApiModels.QueuesApi;

public class DownloadAttachmentFileRequest
{
    /// <summary>
    /// Идентификатор записи в очереди заданий, к которой привязан файл
    /// </summary>
    [Required]
    public int? QueueItemId { get; init; }

    /// <summary>
    /// Идентификатор файла вложения
    /// </summary>
    [Required]
    public int? AttachmentFileId { get; init; }
}
