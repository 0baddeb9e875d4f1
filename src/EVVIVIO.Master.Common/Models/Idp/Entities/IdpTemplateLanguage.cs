using EVVIVIO.Master.Common.Models.Interfaces;

namespace EVVIVIO.Master.Common.Models.Idp.Entities;

/// <summary>
/// A recognition language of an IDP template, at its place in the template's language order.
/// </summary>
public class IdpTemplateLanguage : IEntity
{
    public long Id { get; set; }
    public long TemplateId { get; set; }
    public IdpTemplate Template { get; set; } = null!;

    /// <summary>
    /// A LanguageOptions value.
    /// </summary>
    public long LanguageOptionId { get; set; }
    public int Order { get; set; }
}
