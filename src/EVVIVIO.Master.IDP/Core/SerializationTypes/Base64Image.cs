/*
 * An image as Base64 text, with its width and height.
 */
namespace EVVIVIO.Master.IDP.Core.SerializationTypes;

public class Base64Image
{
    public string? Base64 { get; set; }
    public int Width { get; set; }
    public int Height { get; set; }
}
