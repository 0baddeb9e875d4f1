namespace EVVIVIO.Master.Common.Models.Idp.BusinessLogic;

/// <summary>
/// The editable data of an IDP template sample.
/// </summary>
public class IdpTemplateSampleModel
{
    public string? Description { get; set; }
    public string? TemplateString { get; set; }
    public string? ImageProcessingString { get; set; }
}
