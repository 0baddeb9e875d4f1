using FluentValidation;

namespace Master.ApiModels.QueuesApi;

/// <summary>
/// Links a file already in storage to a queue entry instead of uploading a new one.
/// </summary>
public sealed class AttachExsistFileToQueueItemRequest
{
    /// <summary>
    /// Идентификатор записи в очереди заданий к которому привязывается файл
    /// </summary>
    public int QueueItemId { get; init; }

    /// <summary>
    /// Идентификатор файла, который привязывается к записи в очереди заданий
    /// </summary>
    public int AttachmentFileId { get; init; }

}

public class AttachExsistFileToQueueItemRequestValidator : AbstractValidator<AttachExsistFileToQueueItemRequest>
{
    public AttachExsistFileToQueueItemRequestValidator()
    {
        // Both ids must be positive; zero or negative values fail validation.
        RuleFor(x => x.QueueItemId).GreaterThan(0);
        RuleFor(x => x.AttachmentFileId).GreaterThan(0);
    }
}
