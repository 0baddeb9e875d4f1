/*
 * Edits an email filter parameter: the user picks the field to match and enters a comparison text.
 * Initialization pushes the saved field and text through the update methods. Each one replaces
 * ParameterState with a changed record copy and raises ParameterStateChanged, so the parent gets
 * the state twice on startup.
 */
namespace Master.Pages.Workflows.Components.Blocks.Parameters;

using Master.Store.WorkflowCanvasUseCase.Models.ParameterDefinitions;
using Master.Pages.Common;

using DevExpress.Blazor;

using EVVIVIO.Master.Workflows.Contracts.Models.Parameters;

public partial class FilterParameter : ParameterComponentBase
{
    [Parameter]
    public ActivityParameterState.Filter ParameterState { get; set; } = null!;

    [Parameter]
    public EventCallback<ActivityParameterState.Filter> ParameterStateChanged { get; set; }

    private EmailFilterConditions SelectedFilterField { get; set; } = EmailFilterConditions.From;

    private string CurrentTextValue { get; set; } = string.Empty;

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();

        await UpdateFilterFieldAsync(ParameterState.FilterField);
        await UpdateTextValueAsync(ParameterState.ComparisonValue);
    }

    private async Task UpdateFilterFieldAsync(EmailFilterConditions value)
    {
        SelectedFilterField = value;
        ParameterState      = ParameterState with { FilterField = value };
        
        await ParameterStateChanged.InvokeAsync(ParameterState);
    }

    private async Task UpdateTextValueAsync(string value)
    {
        // A null from the editor is stored as an empty string in both the field and the state.
        CurrentTextValue = value ?? "";
        
        ParameterState = ParameterState with { ComparisonValue = CurrentTextValue };

        await ParameterStateChanged.InvokeAsync(ParameterState);
    }

    private void RemoveParameter()
        => ParentComponent.RemoveParameter(ParameterState);

    /// <summary>
    /// Builds dropdown items from every EmailFilterConditions value except None. Each value's name
    /// is the localization key for its display text. The list is rebuilt on every call.
    /// </summary>
    private List<EnumItemViewModel<EmailFilterConditions>> GetFilterItems()
        => Enum.GetValues<EmailFilterConditions>()
            .Where(c => c != EmailFilterConditions.None)
            .ToList()
            .Select(s => new EnumItemViewModel<EmailFilterConditions>()
            {
                Value       = s,
                DisplayText = Localizer[s.ToString()],
            })
            .ToList();
}
