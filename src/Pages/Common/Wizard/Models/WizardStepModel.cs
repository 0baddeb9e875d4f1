/*
 * Holds one wizard step's display data and state. AddStep sets Index, and WizardModel recomputes
 * IsActive and IsCompleted from the current position on each navigation. IsEnabled only affects
 * the disabled class.
 */
namespace Master.Pages.Common.Wizard.Models;

public class WizardStepModel
{
    #region Properties

    public string Id { get; set; } = Guid.NewGuid().ToString();

    public string Title { get; set; } = string.Empty;

    public string? Description { get; set; }

    public int Index { get; set; }

    public bool IsEnabled { get; set; } = true;
    public bool IsOptional { get; set; } = false;

    public bool IsCompleted { get; set; } = false;

    public bool IsActive { get; set; } = false;

    public string? IconClass { get; set; }
    #endregion Properties
}
