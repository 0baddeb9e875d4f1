namespace EVVIVIO.Master.Common.ViewModels;

/// <summary>
/// A row of the licence usage list: one use of a robot licence.
/// </summary>
public class LicenseUtilizationListItem
{
    [ColumnDefinition(Visible = false)]
    public long Id { get; set; }

    [ColumnDefinition]
    public string LicenseUID { get; set; }

    [ColumnDefinition]
    public string LicenseName { get; set; }

    [ColumnDefinition]
    public string UserID { get; set; }

    [ColumnDefinition]
    public DateTime? UtilizeStartTime { get; set; }

    [ColumnDefinition]
    public DateTime? UtilizeEndTime { get; set; }

    [ColumnDefinition]
    public string LicenseRequester { get; set; }

    [ColumnDefinition]
    public string WorkDefentionName { get; set; }

    [ColumnDefinition]
    public string ServiceField { get; set; }
}
