namespace EVVIVIO.Master.IDP.Core.SerializationTypes;

/// <summary>
/// Options of the image processing done before recognition (grayscale, binarize, deskew), as
/// JSON from the template editor. No caller reads a member yet.
/// </summary>
public class ImageProcessingOptions
{
}
