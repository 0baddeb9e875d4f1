namespace Master.ApiModels.QueuesApi;

/// <summary>
/// Metadata of one attachment file as returned to clients.
/// </summary>
public sealed class GetAttachmentFileResponseItem
{
    /// <summary>
    /// Id файла вложения
    /// </summary>
    public int Id { get; init; }

    /// <summary>
    /// Идентификатор файла в файловом хранилище
    /// </summary>
    public Guid? FileId { get; set; }

    /// <summary>
    /// Хэш-сумма файла
    /// </summary>
    public string HashSum { get; set; } = string.Empty;

    /// <summary>
    /// Размер файла
    /// </summary>
    public long Size { get; set; }

    /// <summary>
    /// Имя файла
    /// </summary>
    public required string Name { get; init; }

    /// <summary>
    /// Расширение файла
    /// </summary>
    public required string FileExtension { get; init; }
    
    /// <summary>
    /// Получить имя файла с расширением.
    /// </summary>
    public string NameWithExtension => FileExtension.Length > 0 ? $"{Name}.{FileExtension}" : Name;
}
