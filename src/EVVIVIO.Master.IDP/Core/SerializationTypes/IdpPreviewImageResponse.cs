namespace EVVIVIO.Master.IDP.Core.SerializationTypes;

/// <summary>
/// A sample image after image processing, for the template editor's preview.
/// No caller reads a member yet.
/// </summary>
public class IdpPreviewImageResponse
{
}
