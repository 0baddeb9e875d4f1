namespace EVVIVIO.Master.IDP.Core.SerializationTypes;

/// <summary>
/// The results of applying a template to every page of a document, over the pages stacked in
/// one image.
/// </summary>
public class IdpTemplateMatchesResult
{
    public List<IdpTemplateMatch> Matches { get; set; } = [];
    public string? ResultImageBase64Data { get; set; }
    public int ResultImageWidth { get; set; }
    public int ResultImageHeight { get; set; }
}
