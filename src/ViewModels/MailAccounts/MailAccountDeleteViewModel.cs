/*
 * Holds a mail account's display fields for deletion, plus dependent processes keyed by long id.
 */
namespace Master.ViewModels.MailAccounts;

public class MailAccountDeleteViewModel
{
    public long Id { get; set; }

    [Display(Name = "Name")]
    public string Name { get; set; } = null!;

    [Display(Name = "DefaultMailAccount")]
    public bool IsDefault { get; set; } = false;

    [Display(Name = "AccessGroup")]
    public string AccessGroupName { get; set; } = null!;

    [Display(Name = "Description")]
    public string? Description { get; set; }

    /// <summary>
    /// Starts as null despite its non-nullable type, so the caller must assign it before reading.
    /// </summary>
    public Dictionary<long, string> DependentProcesses { get; set; } = null!;
}
