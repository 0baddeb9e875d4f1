namespace Master.ApiModels.QueuesApi;

/// <summary>
/// The id is long here, while the request carries it as int.
/// </summary>
public class AttachExsistFileToQueueItemResponse
{
    /// <summary>
    /// Идентификатор загруженного в хранилище файла. 
    /// </summary>
    public long AttachmentFileId { get; set; }
}
