using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Models.Interfaces;

namespace EVVIVIO.Master.Common.Models.Entities;

public class RpaProjectTemplateVersion : IEntity
{
    public long Id { get; set; }
    public long ProjectTemplateId { get; set; }
    public RpaProjectTemplate ProjectTemplate { get; set; } = null!;
    public string Version { get; set; } = null!;
    public string? Description { get; set; }
    public string FileName { get; set; } = null!;
    public bool HasDependencies { get; set; }
    public FileType FileType { get; set; }
    /// <summary>
    /// The id of the stored file of the version (<see cref="StoredFile"/>).
    /// </summary>
    public Guid FileId { get; set; }
    public long Size { get; set; }
    public string? CreatedBy { get; set; }
    public DateTime CreatedOn { get; set; }
    /// <summary>
    /// The name of the template the version belongs to.
    /// </summary>
    public string? Name => ProjectTemplate?.Name;
    public string DownloadFileName => FileName;
}
