/*
 * Holds one robot licence as a list row, with its UID, type, status, free flag and expiration
 * dates. It sits one namespace above the other rows and imports the Lists namespace they live in.
 */
using EVVIVIO.Master.Common.ViewModels.Lists;

namespace EVVIVIO.Master.Common.ViewModels;

/// <summary>
/// A row of the robot licence list.
/// </summary>
public class RobotListItem
{
    [ColumnDefinition(Visible = false)]
    public long Id { get; set; }

    [ColumnDefinition]
    public string LicenseUID { get; set; }

    /// <summary>
    /// Both expiration dates are plain DateTime values, not nullable.
    /// </summary>
    [ColumnDefinition]
    public DateTime ExpirationDateStart { get; set; }

    [ColumnDefinition]
    public DateTime ExpirationDateEnd { get; set; }

    [ColumnDefinition]
    public string Name { get; set; }

    [ColumnDefinition]
    public string LicenseType { get; set; }

    [ColumnDefinition]
    public string LicenseStatus { get; set; }

    [ColumnDefinition]
    public bool IsFree { get; set; }

    [ColumnDefinition]
    public IdNameItem AccessGroup { get; set; }

    [ColumnDefinition]
    public string ServiceField { get; set; }
}
