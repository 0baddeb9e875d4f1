using EVVIVIO.Master.IDP.Core.SerializationTypes.Table;

namespace EVVIVIO.Master.IDP.Core.SerializationTypes;

/// <summary>
/// The result of applying a template to a document image: the recognized elements and the
/// result image.
/// </summary>
public class IdpTemplateResult
{
    public List<IdpTextElement> TextElements { get; set; } = [];
    public List<IdpTableElement> TableElements { get; set; } = [];
    public string? ResultImageBase64Data { get; set; }
    public int ResultImageWidth { get; set; }
    public int ResultImageHeight { get; set; }
}
