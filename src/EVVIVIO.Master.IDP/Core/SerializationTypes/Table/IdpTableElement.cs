namespace EVVIVIO.Master.IDP.Core.SerializationTypes.Table;

/// <summary>
/// A table of a recognition result.
/// </summary>
public class IdpTableElement
{
    public List<IdpTableCell> Cells { get; set; } = [];
}
