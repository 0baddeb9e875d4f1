namespace EVVIVIO.Master.IDP.Core.Constants;

/// <summary>
/// Constants of the IDP module.
/// </summary>
public static class IdpConstants
{
    /// <summary>Extensions, with their dot, of the images IDP accepts.</summary>
    public static readonly IReadOnlySet<string> AllowedImageExtensions =
        new HashSet<string>(StringComparer.OrdinalIgnoreCase) { ".jpg", ".jpeg", ".png", ".bmp", ".tiff", ".tif" };
}
