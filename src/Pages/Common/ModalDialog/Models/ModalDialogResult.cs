using static Master.Pages.Common.ModalDialog.ModalDialog;

namespace Master.Pages.Common.ModalDialog.Models;

/// <summary>
/// How a modal dialog was closed: the button clicked, or null when it was closed without one.
/// </summary>
public class ModalDialogResult
{
    public ModalDialogClickedButtonResult? ClickedButton { get; set; }
}
