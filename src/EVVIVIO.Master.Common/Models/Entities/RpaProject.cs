/*
 * Project record with privacy and deletion flags, creator, times, an optional access group, its
 * versions and the work definitions that depend on it. Unlike most entities here it implements
 * IRestrictedEntity but not IEntity.
 */
using EVVIVIO.Master.Common.Models.Interfaces;

namespace EVVIVIO.Master.Common.Models.Entities;

public class RpaProject : IRestrictedEntity
{
    public long Id { get; set; }
    public string Name { get; set; } = null!;
    public string? Description { get; set; }
    public bool IsPrivate { get; set; }
    public bool IsDeleted { get; set; }
    public DateTime CreatedOn { get; set; }
    public DateTime? ModifiedOn { get; set; }
    public long? AccessGroupId { get; set; }
    public AccessGroup? AccessGroup { get; set; }
    /// <summary>
    /// ActiveVersionId and ActiveVersion are nullable, so a project can exist with no active
    /// version.
    /// </summary>
    public long? ActiveVersionId { get; set; }
    public RpaProjectVersion? ActiveVersion { get; set; }
    public string? CreatedBy { get; set; }
    public ICollection<RpaProjectVersion> ProjectVersions { get; set; } = new List<RpaProjectVersion>();
    public ICollection<WorkDefinition> DependentWorkDefinitions { get; set; } = new List<WorkDefinition>();
}
