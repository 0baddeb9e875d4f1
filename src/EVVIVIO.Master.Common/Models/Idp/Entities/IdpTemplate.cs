using System.ComponentModel.DataAnnotations.Schema;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Interfaces;

namespace EVVIVIO.Master.Common.Models.Idp.Entities;

/// <summary>
/// A document recognition (IDP) template with its sample documents.
/// </summary>
public class IdpTemplate : IEntity, IRestrictedEntity
{
    public long Id { get; set; }
    public string Name { get; set; } = null!;
    public string? Description { get; set; }
    public long? AccessGroupId { get; set; }
    public AccessGroup? AccessGroup { get; set; }
    public DateTime CreatedOn { get; set; }
    public DateTime? ModifiedOn { get; set; }
    public ICollection<IdpTemplateLanguage> TemplateLanguages { get; set; } = new List<IdpTemplateLanguage>();
    public ICollection<IdpTemplateSample> TemplateSamples { get; set; } = new List<IdpTemplateSample>();

    /// <summary>
    /// The recognition languages (LanguageOptions values) in their order.
    /// </summary>
    [NotMapped]
    public List<long> Languages => TemplateLanguages
        .OrderBy(p => p.Order)
        .Select(p => p.LanguageOptionId)
        .ToList();
}
