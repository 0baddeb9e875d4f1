namespace EVVIVIO.Master.IDP.Core.SerializationTypes.Table;

/// <summary>
/// The area of a table on the image, as drawn on the template screen.
/// </summary>
public class IdpTablePropsElement
{
    public string? Name { get; set; }

    public int X { get; set; }

    public int Y { get; set; }

    public int Width { get; set; }

    public int Height { get; set; }
}
