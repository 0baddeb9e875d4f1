/*
 * Forwards edited multiline text to the parent as a state copy with only Value changed, leaving
 * DisplayValue as it was. The local ParameterState is not reassigned here.
 */
namespace Master.Pages.Workflows.Components.Blocks.Parameters;

using Master.Store.WorkflowCanvasUseCase.Models.ParameterDefinitions;

public partial class MultilinePlainTextParameter : ParameterComponentBase
{
    [Parameter]
    public ActivityParameterState.MultilinePlainText ParameterState { get; set; } = null!;

    [Parameter]
    public EventCallback<ActivityParameterState.MultilinePlainText> ParameterStateChanged { get; set; }

    private async Task ValueChanged(string value)
        => await ParameterStateChanged.InvokeAsync(ParameterState with { Value = value });
}
