using System.ComponentModel.DataAnnotations;

namespace Master.ApiModels.QueuesApi;

/// <summary>
/// The file arrives as form data, so this binds from a multipart request.
/// </summary>
public class AttachFileToQueueItemRequest
{
    /// <summary>
    /// Идентификатор записи в очереди заданий к которому привязывается файл
    /// </summary>
    [Required]
    public int QueueItemId { get; init; }

    /// <summary>
    /// Прикрепляемый файл
    /// </summary>
    [Required]
    public IFormFile File { get; set; } = null!;
}
