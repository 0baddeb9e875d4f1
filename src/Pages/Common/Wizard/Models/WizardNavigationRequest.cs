/*
 * Carries a posted wizard command; its property names match the keys that both wizard components
 * send in hx-vals.
 */
using Microsoft.AspNetCore.Components;

namespace Master.Pages.Common.Wizard.Models;

public class WizardNavigationRequest
{
    #region Properties

    public string WizardId { get; set; } = string.Empty;

    public WizardNavigationAction Action { get; set; }

    public int CurrentStepIndex { get; set; }

    public int? TargetStepIndex { get; set; }

    #endregion Properties
}
