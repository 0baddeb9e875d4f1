namespace EVVIVIO.Master.IDP.Core.SerializationTypes;

/// <summary>
/// The image as the processing options leave it, for the preview of the template screen.
/// </summary>
public class IdpPreviewImageResponse
{
    public string? ResultImageBase64Data { get; set; }

    public int ResultImageWidth { get; set; }

    public int ResultImageHeight { get; set; }
}
