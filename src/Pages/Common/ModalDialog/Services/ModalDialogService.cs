using Master.Pages.Common.ModalDialog.Models;
using Master.Pages.Common.ModalDialog.Parametrs;

namespace Master.Pages.Common.ModalDialog.Services;

/// <summary>
/// Opens and closes the modal dialogs of a circuit; the ModalDialogProvider of the page shows them.
/// </summary>
public class ModalDialogService : IModalDialogService
{
    public event Action<ModalDialogReference, object> OnShow;
    public event Action<ModalDialogReference, object> OnClose;

    public ModalDialogReference Show(ModalDialogParameters parameter)
    {
        var reference = new ModalDialogReference(parameter);
        OnShow?.Invoke(reference, parameter);
        return reference;
    }

    /// <summary>
    /// Closes the dialog; a dialog closed without a clicked button gets a result with none.
    /// </summary>
    public void Close(ModalDialogReference modalDialogReference)
    {
        modalDialogReference.SetResult(new ModalDialogResult());
        OnClose?.Invoke(modalDialogReference, modalDialogReference.Result.Result);
    }
}
