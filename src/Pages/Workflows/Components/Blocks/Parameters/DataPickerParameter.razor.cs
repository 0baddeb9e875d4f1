/*
 * Forwards each picked date text to the parent as a state copy with Value and DisplayValue both
 * set to it. The local ParameterState is not reassigned here.
 */
namespace Master.Pages.Workflows.Components.Blocks.Parameters;

using Master.Store.WorkflowCanvasUseCase.Models.ParameterDefinitions;

public partial class DataPickerParameter : ParameterComponentBase
{
    [Parameter]
    public ActivityParameterState.DatePicker ParameterState { get; set; } = null!;

    [Parameter]
    public EventCallback<ActivityParameterState.DatePicker> ParameterStateChanged { get; set; }

    private async Task ValueChanged(string value)
        => await ParameterStateChanged.InvokeAsync(ParameterState with { Value = value, DisplayValue = value });
}
