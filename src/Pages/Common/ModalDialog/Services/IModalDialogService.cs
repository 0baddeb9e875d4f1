/*
 * Show opens a dialog from ModalDialogParameters and returns a ModalDialogReference, which Close
 * takes back; OnShow and OnClose pass that reference and an object payload to subscribers.
 */
using Master.Pages.Common.ModalDialog.Models;
using Master.Pages.Common.ModalDialog.Parametrs;

namespace Master.Pages.Common.ModalDialog.Services;

public interface IModalDialogService
{
    event Action<ModalDialogReference, object> OnShow;
    event Action<ModalDialogReference, object> OnClose;
    ModalDialogReference Show(ModalDialogParameters parameter);
    void Close(ModalDialogReference modalDialogReference);
}
