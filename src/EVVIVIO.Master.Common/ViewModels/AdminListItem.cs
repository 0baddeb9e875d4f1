/*
 * Columns of the user list: identity, roles and groups as string lists, status, email, an AD flag,
 * and employee and department fields. Id is a string here, unlike the long ids of the other lists,
 * and is the only column with Visible = false.
 */
namespace EVVIVIO.Master.Common.ViewModels;

/// <summary>
/// A row of the user list.
/// </summary>
public class AdminListItem
{
    [ColumnDefinition(Visible = false)]
    public string Id { get; set; }

    [ColumnDefinition]
    public string Name { get; set; }

    [ColumnDefinition]
    public List<string> Roles { get; set; }

    [ColumnDefinition]
    public List<string> Groups { get; set; }

    [ColumnDefinition]
    public string Status { get; set; }

    [ColumnDefinition]
    public string Email { get; set; }

    [ColumnDefinition]
    public bool AD { get; set; }

    [ColumnDefinition]
    public string EmployeeId { get; set; }

    [ColumnDefinition]
    public string EmployeeFullName { get; set; }

    [ColumnDefinition]
    public string DepartmentId { get; set; }

    [ColumnDefinition]
    public string DepartmentName { get; set; }

    [ColumnDefinition]
    public string ServiceField { get; set; }
}
