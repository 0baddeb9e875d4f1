/*
 * Join row linking one dependency version to one author; the two ids form the pair, and there is
 * no separate Id.
 */
namespace EVVIVIO.Master.Common.Models.Entities;

public class DependencyVersionAuthor
{
    public long DependencyVersionId { get; set; }
    public DependencyVersion DependencyVersion { get; set; } = null!;
    public long DependencyAuthorId { get; set; }
    public DependencyAuthor DependencyAuthor { get; set; } = null!;
}
