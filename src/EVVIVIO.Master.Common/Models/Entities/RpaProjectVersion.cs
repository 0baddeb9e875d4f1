using EVVIVIO.Master.Common.Models.Interfaces;

namespace EVVIVIO.Master.Common.Models.Entities;

public class RpaProjectVersion : IEntity
{
    public long Id { get; set; }
    public long ProjectId { get; set; }
    public RpaProject Project { get; set; } = null!;
    public string Version { get; set; } = null!;
    public long Size { get; set; }
    public string? CreatedBy { get; set; }
    public string? ModifiedBy { get; set; }
}
