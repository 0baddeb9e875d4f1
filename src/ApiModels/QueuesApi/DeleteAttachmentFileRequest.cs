using FluentValidation;

namespace Master.ApiModels.QueuesApi;

public class DeleteAttachmentFileRequest
{
    /// <summary>
    /// Идентификатор записи в очереди заданий, к которой привязан файл
    /// </summary>
    public int QueueItemId { get; init; }

    /// <summary>
    /// Идентификатор файла, который нужно открепить
    /// </summary>
    public int AttachmentFileId { get; init; }
}

/// <summary>
/// NotEmpty on an int rejects only 0, so negative ids pass, unlike the attach validator's
/// GreaterThan(0).
/// </summary>
public class DeleteAttachmentFileRequestValidator : AbstractValidator<DeleteAttachmentFileRequest>
{
    public DeleteAttachmentFileRequestValidator()
    {
        RuleFor(request => request.QueueItemId).NotEmpty();
        RuleFor(request => request.AttachmentFileId).NotEmpty();
    }
}
