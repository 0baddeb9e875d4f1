namespace EVVIVIO.Master.IDP.Core.SerializationTypes;

/// <summary>
/// A text element of a document: a named field of a recognition result, or a recognized word,
/// with its place on the page image (pixels).
/// </summary>
public class IdpTextElement
{
    public string? Name { get; set; }
    public string? Text { get; set; }
    public int X { get; set; }
    public int Y { get; set; }
    public int Width { get; set; }
    public int Height { get; set; }
}
