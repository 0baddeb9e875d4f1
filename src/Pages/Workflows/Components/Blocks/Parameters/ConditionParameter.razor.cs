/*
 * Edits one condition parameter of a workflow block: the user picks a result from entries looked
 * up from the parent block's activity, a comparison operator and a comparison text. Each edit
 * replaces ParameterState with a record copy that carries the change and raises
 * ParameterStateChanged, so the parent always receives the full updated state. Initialization
 * fetches the result entries, restores the saved choices and pushes them through the same update
 * methods.
 */
namespace Master.Pages.Workflows.Components.Blocks.Parameters;

using Master.Store.WorkflowCanvasUseCase.Models.ParameterDefinitions;
using Master.Store.ActivityDefinitionsUseCase;
using Master.Store.WorkflowCanvasUseCase.Models;
using Master.Services.WorkflowsUI.Dropdowns;

using DevExpress.Blazor;

using Fluxor;

using EVVIVIO.Master.Workflows.Contracts.Models.Parameters;

public partial class ConditionParameter : ParameterComponentBase
{
    [Parameter]
    public ActivityParameterState.Condition ParameterState { get; set; } = null!;

    [Parameter]
    public EventCallback<ActivityParameterState.Condition> ParameterStateChanged { get; set; }

    [Inject]
    private IDropdownLookupService DropdownLookupService { get; set; } = null!;

    [Inject]
    private IState<ActivityDefinitionsCacheState> ActivityDefinitionsCache { get; set; } = null!;

    private ComparisonOperators SelectedOperator { get; set; } = ComparisonOperators.EqualTo;

    private List<DropdownEntry.GuidQualifiedTitle>? Data { get; set; }

    private DropdownEntry.GuidQualifiedTitle? SelectedValue { get; set; }

    private string CurrentTextValue { get; set; } = string.Empty;

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();

        if (ParentComponent.Model is not null)
        {
            var dropdownContent = await DropdownLookupService
                                        .FetchDropdownValuesAsync(
                                            source: new DropdownDataLookupSource.BlockResults(StartActivityGuid: ParentComponent.Model.Id),
                                            addSourceName: false,
                                            activitiyDefinitions: ActivityDefinitionsCache.Value.AvailableActivitiesDefinitions);

            // The fetched list is stored only when the state has no cache yet, so a re-created
            // component reuses the first list and its order. Data points at that same list.
            ParameterState.EntriesCache ??= [..dropdownContent.Cast<DropdownEntry.GuidQualifiedTitle>()];
            Data = ParameterState.EntriesCache;
        }
        else
        {
            Data = [];
        }

        // Restores the saved result by matching both activity id and short name. If nothing
        // matches, as on a new condition, the first entry is chosen. With an empty list nothing is
        // selected and ResultParameter keeps its old value.
        var selected = Data.Find(v
                                => v.ActivityId == ParameterState.ResultParameter?.ActivityId
                                && v.QualifiedTitle.ShortName == ParameterState.ResultParameter.ResultName)
            ?? Data.FirstOrDefault();

        if (selected is not null)
        {
            await UpdateSelectedValue(selected);
        }

        // These run after the result selection, and each copies the latest ParameterState, so no
        // earlier change is lost. Initialization therefore raises ParameterStateChanged up to
        // three times.
        await UpdateComparisonOperatorType(ParameterState.ComparisonOperator);
        await UpdateTextValue(ParameterState.ComparisonValue);
    }

    private async Task UpdateComparisonOperatorType(ComparisonOperators value)
    {
        SelectedOperator = value;
        ParameterState  = ParameterState with { ComparisonOperator = value };

        await ParameterStateChanged.InvokeAsync(ParameterState);
    }

    private async Task UpdateSelectedValue(DropdownEntry.GuidQualifiedTitle value)
    {
        SelectedValue = value;
        
        ParameterState = ParameterState with
        {
            DisplayValue = value.QualifiedTitle.ShortName,
            ResultParameter = new(value.ActivityId, value.QualifiedTitle.ShortName),
        };
        
        await ParameterStateChanged.InvokeAsync(ParameterState);
    }

    private async Task UpdateTextValue(string value)
    {
        // A null from the editor is stored as an empty string, both in the field and in the state.
        CurrentTextValue = value ?? "";
        
        ParameterState = ParameterState with { ComparisonValue = CurrentTextValue };

        await ParameterStateChanged.InvokeAsync(ParameterState);
    }

    private void RemoveParameter()
        => ParentComponent.RemoveParameter(ParameterState);
}
