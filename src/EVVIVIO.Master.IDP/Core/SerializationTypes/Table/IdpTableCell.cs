namespace EVVIVIO.Master.IDP.Core.SerializationTypes.Table;

/// <summary>
/// A cell of a recognized table.
/// </summary>
public class IdpTableCell
{
    public int Row { get; set; }
    public int Column { get; set; }
    public string? Text { get; set; }
}
