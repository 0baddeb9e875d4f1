using EVVIVIO.Master.Common.Models.Interfaces;

namespace EVVIVIO.Master.Common.Models.Entities;

public class DependencyVersion : IEntity
{
    public long Id { get; set; }
    public long DependencyId { get; set; }
    public Dependency Dependency { get; set; } = null!;
    public string Version { get; set; } = null!;
    public long? LicenseId { get; set; }
    public DependencyLicense? License { get; set; }
    /// <summary>
    /// The stored file of the version (<see cref="StoredFile"/>).
    /// </summary>
    public Guid FileId { get; set; }
    public DateTime CreatedOn { get; set; }
    /// <summary>
    /// The dependency's name, as audit records name a version.
    /// </summary>
    public string? Name => Dependency?.Name;
    public ICollection<DependencyVersionAuthor> DependencyVersionsAuthors { get; set; } = new List<DependencyVersionAuthor>();
}
