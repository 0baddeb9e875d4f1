namespace EVVIVIO.Master.IDP.Core.SerializationTypes.Table;

/// <summary>
/// The rows and columns found in a table area: the borders between them (image coordinates,
/// top to bottom and left to right) and the text of each cell.
/// </summary>
public class IdpTableLayout
{
    public List<int> RowBorders { get; set; } = [];

    public List<int> ColumnBorders { get; set; } = [];

    public List<IdpTableCell> Cells { get; set; } = [];
}
