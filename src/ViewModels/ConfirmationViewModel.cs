/*
 * Header text, message and element ids that a confirmation modal is built from.
 */
namespace Master.ViewModels
{
    public record ConfirmationViewModel(string Header, string RequestMessage, string ModalId, string YesBtnId, string NoBtnId);
}
