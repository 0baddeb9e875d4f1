namespace Master.Pages.Common.ModalDialog.Parametrs;

/// <summary>
/// What a modal dialog shows: its title, its message and its buttons.
/// </summary>
public class ModalDialogParameters
{
    public string Title { get; set; }

    public string Message { get; set; }

    public ModalDialogType Type { get; set; }
}
