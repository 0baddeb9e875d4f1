/*
 * Holds one mail account as a row of a list. Every public property carries ColumnDefinition, and
 * only Id sets Visible = false on it, so the id travels with the row but is marked not visible.
 */
namespace EVVIVIO.Master.Common.ViewModels.Lists;

/// <summary>
/// A row of the mail account list.
/// </summary>
public class MailAccountListItem
{
    [ColumnDefinition(Visible = false)]
    public long Id { get; set; }

    [ColumnDefinition]
    public bool DefaultMailAccountHeader { get; set; }

    [ColumnDefinition]
    public string Name { get; set; }

    /// <summary>
    /// Logins, Emails and MailServers are lists, so one row may hold several values in each of
    /// these columns.
    /// </summary>
    [ColumnDefinition]
    public List<string> Logins { get; set; }

    [ColumnDefinition]
    public List<string> Emails { get; set; }

    [ColumnDefinition]
    public List<string> MailServers { get; set; }

    [ColumnDefinition]
    public string AuthenticationType { get; set; }

    [ColumnDefinition]
    public string Description { get; set; }

    [ColumnDefinition]
    public IdNameItem AccessGroup { get; set; }

    [ColumnDefinition]
    public DateTime CreatedOn { get; set; }

    [ColumnDefinition]
    public DateTime? ModifiedOn { get; set; }

    [ColumnDefinition]
    public string ServiceField { get; set; }
}
