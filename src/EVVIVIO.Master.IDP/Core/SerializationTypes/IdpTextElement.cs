namespace EVVIVIO.Master.IDP.Core.SerializationTypes;

/// <summary>
/// A text element of a document: a named field of a recognition result, or a recognized word.
/// </summary>
public class IdpTextElement
{
    public string? Name { get; set; }
    public string? Text { get; set; }
}
