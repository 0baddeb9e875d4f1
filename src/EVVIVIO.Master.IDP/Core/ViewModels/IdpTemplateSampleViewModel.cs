namespace EVVIVIO.Master.IDP.Core.ViewModels;

/// <summary>
/// A sample created with a new IDP template.
/// </summary>
public class IdpTemplateSampleViewModel
{
    public string? Description { get; set; }
    public byte[] TemplateImage { get; set; } = [];
    public string? TemplateString { get; set; }
    public string? ImageProcessingString { get; set; }
}
