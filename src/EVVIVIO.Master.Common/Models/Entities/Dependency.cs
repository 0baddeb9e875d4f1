/*
 * Entity for a dependency with its file type, times, versions, and tags joined through
 * DependencyDependencyTag rows.
 */
using EVVIVIO.Master.Common.Models.Interfaces;

namespace EVVIVIO.Master.Common.Models.Entities;

public class Dependency : IEntity
{
    public long Id { get; set; }
    public string Name { get; set; } = null!;
    public string? Description { get; set; }
    public string? FileType { get; set; }
    public DateTime CreatedOn { get; set; }
    public DateTime? ModifiedOn { get; set; }
    /// <summary>
    /// Link rows, not tags; each names one DependencyTag by id.
    /// </summary>
    public ICollection<DependencyDependencyTag> DependenciesTags { get; set; } = new List<DependencyDependencyTag>();
    public ICollection<DependencyVersion> Versions { get; set; } = new List<DependencyVersion>();
}
