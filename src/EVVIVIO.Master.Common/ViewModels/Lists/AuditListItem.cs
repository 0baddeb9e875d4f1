/*
 * Columns of the audit log: the acting user and domain names, action time, action, section,
 * changed object and its name, IP address and comment. Unlike most lists here, Id is a plain
 * ColumnDefinition without Visible = false.
 */
namespace EVVIVIO.Master.Common.ViewModels.Lists;

/// <summary>
/// A row of the audit log: one recorded user action.
/// </summary>
public class AuditListItem
{
    [ColumnDefinition]
    public long Id { get; set; }

    [ColumnDefinition]
    public string User { get; set; }

    [ColumnDefinition]
    public string DomainUserName { get; set; }

    [ColumnDefinition]
    public string NameOfDomain { get; set; }

    [ColumnDefinition]
    public DateTime ActionTime { get; set; }

    [ColumnDefinition]
    public string Action { get; set; }

    [ColumnDefinition]
    public string Section { get; set; }

    [ColumnDefinition]
    public string ChangedObject { get; set; }

    [ColumnDefinition]
    public string ChangedObjectName { get; set; }

    [ColumnDefinition]
    public string UserIpAddress { get; set; }

    [ColumnDefinition]
    public string Comment { get; set; }

    [ColumnDefinition]
    public string ServiceField { get; set; }
}
