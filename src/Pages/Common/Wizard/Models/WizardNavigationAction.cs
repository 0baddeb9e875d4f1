/*
 * Wizard navigation moves, with Next as zero, the default value.
 */
namespace Master.Pages.Common.Wizard.Models;

public enum WizardNavigationAction
{
    Next,
    Previous,
    Skip,
    Finish,
    GoToStep
}
