using Microsoft.AspNetCore.Http;

namespace EVVIVIO.Master.IDP.Core.ViewModels;

/// <summary>
/// The IDP template sample form (create and edit).
/// </summary>
public class IdpTemplateSampleInputModel
{
    public long Id { get; set; }
    public long TemplateId { get; set; }
    public string? Description { get; set; }

    /// <summary>
    /// Image or PDF of the sample (create).
    /// </summary>
    public IFormFile? TemplateImageFile { get; set; }

    /// <summary>
    /// The stored image of the sample (edit).
    /// </summary>
    public byte[]? TemplateImageFileOld { get; set; }

    /// <summary>
    /// Structure drawn on the sample (JSON of IdpTemplateStructure).
    /// </summary>
    public string? IdpTemplateStructureJson { get; set; }

    /// <summary>
    /// Image processing options (JSON of ImageProcessingOptions).
    /// </summary>
    public string? ImageProcessingOptionsJson { get; set; }

    /// <summary>
    /// Names of the semantic elements used in the template's other samples.
    /// </summary>
    public List<string> PreviouslyUsedSemanticElementNames { get; set; } = [];

    /// <summary>
    /// The template's recognition languages (LanguageOptions values) in their order.
    /// </summary>
    public List<long> TemplateLanguages { get; set; } = [];
    public bool DisabledEditActions { get; set; }
}
