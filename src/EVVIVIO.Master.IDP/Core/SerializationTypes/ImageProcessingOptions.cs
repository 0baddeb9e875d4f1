namespace EVVIVIO.Master.IDP.Core.SerializationTypes;

/// <summary>
/// The filters applied to a scanned image before its words are recognized (the options form of
/// the IDP template screen): grayscale with channel weights, binarization over tiles and deskew.
/// </summary>
public class ImageProcessingOptions
{
    public bool Grayscale { get; set; }

    public float GrayscaleRedWeight { get; set; } = 0.3f;

    public float GrayscaleGreenWeight { get; set; } = 0.5f;

    public float GrayscaleBlueWeight { get; set; } = 0.2f;

    public bool Binarize { get; set; }

    /// <summary>
    /// The tile size in pixels over which the threshold is taken.
    /// </summary>
    public int BinarizeSizeX { get; set; } = 256;

    public int BinarizeSizeY { get; set; } = 256;

    /// <summary>
    /// How many neighbour tiles (each side) the threshold of a tile is smoothed over.
    /// </summary>
    public int BinarizeSmoothX { get; set; } = 1;

    public int BinarizeSmoothY { get; set; } = 1;

    /// <summary>
    /// How far (0 to 1) the threshold of a tile may go below its Otsu threshold towards the darkest pixel.
    /// </summary>
    public float BinarizeScoreFraction { get; set; } = 0.1f;

    public bool Deskew { get; set; }

    /// <summary>
    /// How much the image is reduced for the sweep over angles.
    /// </summary>
    public int DeskewReduction { get; set; } = 4;

    /// <summary>
    /// How much it is reduced for the finer search around the best angle.
    /// </summary>
    public int DeskewRedSearch { get; set; } = 2;

    /// <summary>
    /// The largest skew looked for, in degrees each way.
    /// </summary>
    public float DeskewRange { get; set; } = 7;

    /// <summary>
    /// The step of the sweep, in degrees.
    /// </summary>
    public float DeskewDelta { get; set; } = 1;

    /// <summary>
    /// The gray value (0 to 255) under which a pixel counts as ink.
    /// </summary>
    public int DeskewThresholdValue { get; set; } = 130;
}
