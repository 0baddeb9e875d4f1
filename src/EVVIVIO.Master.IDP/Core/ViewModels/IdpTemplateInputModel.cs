using EVVIVIO.Master.Common.ViewModels.Abstractions;
using Microsoft.AspNetCore.Http;

namespace EVVIVIO.Master.IDP.Core.ViewModels;

/// <summary>
/// The IDP template form (create and edit).
/// </summary>
public class IdpTemplateInputModel : IHasAccessGroupChoice
{
    public IdpTemplateViewModel IdpTemplate { get; set; } = new();
    public long? AccessGroupId { get; set; }
    public List<SelectListItem> AccessGroupsList { get; set; } = [];

    /// <summary>
    /// LanguageOptions values in their order.
    /// </summary>
    public List<long> SelectedLanguages { get; set; } = [];

    /// <summary>
    /// The template's samples, id to description.
    /// </summary>
    public Dictionary<long, string> SamplesDictionary { get; set; } = [];
    public bool IsDisabledEditAction { get; set; }

    /// <summary>
    /// The sample shown on the create form.
    /// </summary>
    public IdpTemplateSampleInputModel DefaultSample { get; set; }

    /// <summary>
    /// Image or PDF of the first sample (create).
    /// </summary>
    public IFormFile? TemplateImageFile { get; set; }

    /// <summary>
    /// Structure of the first sample (JSON of IdpTemplateStructure).
    /// </summary>
    public string? IdpTemplateStructureJson { get; set; }

    /// <summary>
    /// Image processing options of the first sample (JSON of ImageProcessingOptions).
    /// </summary>
    public string? ImageProcessingOptionsJson { get; set; }
}
