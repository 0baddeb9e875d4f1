using Master.Pages.Common.ModalDialog.Parametrs;

namespace Master.Pages.Common.ModalDialog.Models;

/// <summary>
/// One shown modal dialog; Result completes when the dialog closes.
/// </summary>
public class ModalDialogReference
{
    private readonly TaskCompletionSource<ModalDialogResult> _result = new(TaskCreationOptions.RunContinuationsAsynchronously);

    public ModalDialogReference(ModalDialogParameters parameters) => Parameters = parameters;

    public ModalDialogParameters Parameters { get; }

    public Task<ModalDialogResult> Result => _result.Task;

    /// <summary>
    /// Sets the result once; later calls change nothing.
    /// </summary>
    public void SetResult(ModalDialogResult result) => _result.TrySetResult(result);
}
