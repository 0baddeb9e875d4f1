using EVVIVIO.Master.Common.Models.Interfaces;

namespace EVVIVIO.Master.Common.Models.Idp.Entities;

/// <summary>
/// A sample document of an IDP template: its image, the template structure drawn on it (JSON)
/// and the image processing options (JSON).
/// </summary>
public class IdpTemplateSample : IEntity
{
    public long Id { get; set; }
    public long TemplateId { get; set; }
    public IdpTemplate Template { get; set; } = null!;
    public string? Description { get; set; }
    public byte[] TemplateImage { get; set; } = [];
    public string? TemplateString { get; set; }
    public string? ImageProcessingString { get; set; }
}
