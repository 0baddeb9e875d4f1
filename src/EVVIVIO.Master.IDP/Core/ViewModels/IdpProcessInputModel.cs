namespace EVVIVIO.Master.IDP.Core.ViewModels;

/// <summary>
/// The IDP process form.
/// </summary>
public class IdpProcessInputModel
{
    public long Id { get; set; }
    public string Name { get; set; }
    public long TemplateId { get; set; }

    /// <summary>
    /// Image processing options (JSON of ImageProcessingOptions).
    /// </summary>
    public string? ImageProcessingOptionsJson { get; set; }

    /// <summary>
    /// The templates to choose from.
    /// </summary>
    public List<SelectListItem> Templates { get; set; } = [];
}
