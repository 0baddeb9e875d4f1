/*
 * Join row pairing one dependency with one tag; it has no Id of its own and does not implement
 * IEntity.
 */
namespace EVVIVIO.Master.Common.Models.Entities;

public class DependencyDependencyTag
{
    public long DependencyId { get; set; }
    public Dependency Dependency { get; set; } = null!;
    public long DependencyTagId { get; set; }
    public DependencyTag DependencyTag { get; set; } = null!;
}
