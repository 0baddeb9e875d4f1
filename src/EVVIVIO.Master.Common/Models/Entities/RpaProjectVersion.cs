using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Models.Interfaces;

namespace EVVIVIO.Master.Common.Models.Entities;

public class RpaProjectVersion : IEntity
{
    public long Id { get; set; }
    public long ProjectId { get; set; }
    public RpaProject Project { get; set; } = null!;
    public string Version { get; set; } = null!;
    public string? Description { get; set; }
    public string? EntryPoint { get; set; }
    public bool HasDependencies { get; set; }
    public FileType FileType { get; set; }
    /// <summary>
    /// The id of the stored file of the version (<see cref="StoredFile"/>).
    /// </summary>
    public Guid FileId { get; set; }
    public long Size { get; set; }
    public DateTime CreatedOn { get; set; }
    /// <summary>
    /// The name of the project the version belongs to.
    /// </summary>
    public string? Name => Project?.Name;
    public string DownloadFileName => $"{Project?.Name}.{Version}.{FileType.ToString().ToLowerInvariant()}";
    public string? CreatedBy { get; set; }
    public string? ModifiedBy { get; set; }
}
