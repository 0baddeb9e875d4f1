/*
 * Two dialog layouts: one close button, or submit and cancel buttons.
 */
namespace Master.Pages.Common.ModalDialog.Parametrs
{
    public enum ModalDialogType
    {
        OneCloseButton,
        SubmitCancelButtons
    }
}
