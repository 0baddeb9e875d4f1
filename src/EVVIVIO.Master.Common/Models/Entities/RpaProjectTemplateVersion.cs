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
    public long Size { get; set; }
    public string? CreatedBy { get; set; }
    public DateTime CreatedOn { get; set; }
}
