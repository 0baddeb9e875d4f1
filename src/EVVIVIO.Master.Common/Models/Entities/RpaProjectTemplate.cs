/*
 * Project template record: a template type, creator, times, an optional access group, a deletion
 * flag, an optional active version and all its versions. Like RpaProject it implements
 * IRestrictedEntity but not IEntity.
 */
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.Models.Interfaces;

namespace EVVIVIO.Master.Common.Models.Entities;

public class RpaProjectTemplate : IRestrictedEntity
{
    public long Id { get; set; }
    public string Name { get; set; } = null!;
    public string? Description { get; set; }
    public ProjectTemplateType TemplateType { get; set; }
    public string? CreatedBy { get; set; }
    public DateTime CreatedOn { get; set; }
    public DateTime? ModifiedOn { get; set; }
    public long? AccessGroupId { get; set; }
    public AccessGroup? AccessGroup { get; set; }
    public bool IsDeleted { get; set; }
    /// <summary>
    /// Nullable, so a template may have no active version.
    /// </summary>
    public long? ActiveVersionId { get; set; }
    public RpaProjectTemplateVersion? ActiveVersion { get; set; }
    public ICollection<RpaProjectTemplateVersion> TemplateVersions { get; set; } = new List<RpaProjectTemplateVersion>();
}
