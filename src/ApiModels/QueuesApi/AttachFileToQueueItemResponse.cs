namespace Master.ApiModels.QueuesApi;

/// <summary>
/// Returned after an upload; the id is long, wider than the int ids taken by the delete and
/// download requests.
/// </summary>
public class AttachFileToQueueItemResponse
{
    /// <summary>
    /// Идентификатор загруженного в хранилище файла. По данному Id можно далее запрашивать файл из API.
    /// </summary>
    public long AttachmentFileId { get; init; }
}
