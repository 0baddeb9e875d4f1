/*
 * Lets a parameter point at a named result of another activity in the workflow, using two
 * DevExpress combo boxes: activity first, then one of its results. On initialization, the
 * component fetches the activity dropdown entries. It drops the activity being edited in the
 * parent modal, resolves the remaining entries against the Fluxor WorkflowSequenceState, and
 * preselects the stored reference when it can be found. Choosing an activity refills the result
 * list and picks its first result. Either choice raises ParameterStateChanged with a new
 * ActivityResultParameterState of activity Id and result name, but only when both an activity and
 * a result are selected.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Fluxor;
using Master.Store.WorkflowCanvasUseCase.Models.ParameterDefinitions;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Master.Services.WorkflowsUI.Dropdowns;
using Master.Store.ActivityDefinitionsUseCase;
using Master.Store.WorkflowCanvasUseCase;
using Master.Store.WorkflowCanvasUseCase.Models;

namespace Master.Pages.Workflows.Components.Blocks.Parameters;

public class ResultSelectionParameter : ParameterComponentBase
{
    [Parameter]
    public ActivityParameterState.ResultProp ParameterState { get; set; } = null!;
    

    [Parameter]
    public EventCallback<ActivityParameterState.ResultProp> ParameterStateChanged { get; set; }

    [Inject]
    private IDropdownLookupService LookupService { get; set; } = null!;

    [Inject]
    private IState<WorkflowSequenceState> State { get; set; } = null!;

    [Inject]
    private IState<ActivityDefinitionsCacheState> ActivityDefinitionsCache { get; set; } = null!;

    /// <summary>
    /// This holds a deferred LINQ query, not a list. Every enumeration, such as each render or the
    /// FirstOrDefault in initialization, re-reads State.Value and re-runs the filters against the
    /// store as it is at that moment.
    /// </summary>
    private IEnumerable<ActivityState> ActivityStates { get; set; } = Array.Empty<ActivityState>();
    private ActivityState? SelectedActivity { get; set; }

    /// <summary>
    /// This is also deferred, so each enumeration re-resolves result ids through the current
    /// ResultContainer.
    /// </summary>
    private IEnumerable<ActivityResultState> ResultsList { get; set; } = Array.Empty<ActivityResultState>();
    private ActivityResultState? SelectedResult { get; set; } = null;

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();

        // The lookup receives the cached activity definitions from ActivityDefinitionsCache.
        var nestedActivityStates = await LookupService.FetchDropdownValuesAsync(new DropdownDataLookupSource.Activities(), true, ActivityDefinitionsCache.Value.AvailableActivitiesDefinitions);
        // Cast throws an InvalidCastException if any entry is not a GuidTitle. The first filter
        // excludes the activity open in the parent modal; when Model is null, nothing is excluded.
        // Ids with no entry in ActivitiesContainer are dropped.
        ActivityStates = nestedActivityStates.Cast<DropdownEntry.GuidTitle>()
            .Where(guidTitle => guidTitle.Id != ParentComponent!.Model?.Id)
            .Select(guidTitle => State.Value.ActivitiesContainer.GetByKey(guidTitle.Id))
            .Where(x => x != null);
        
        // The stored reference is looked up directly by ActivityId, not within ActivityStates. A
        // stored activity can therefore be selected even when the exclusion filter would hide it
        // from the list.
        var isSelectedActivityFound = State.Value.ActivitiesContainer.ById.TryGetValue(ParameterState.ResultParameterState?.ActivityId ?? Guid.Empty, out var selectedActivity);
        // When the lookup fails, the first listed activity is used. With an empty list this is
        // still null despite the null-forgiving operator, which the check below handles.
        SelectedActivity = isSelectedActivityFound && selectedActivity != null ? selectedActivity : ActivityStates.FirstOrDefault()!;

        if (SelectedActivity != null)
        {
            ResultsList = SelectedActivity.ResultIds
                .Select(r => State.Value.ResultContainer.GetByKey(r))
                .Where(x => x != null);
            
            // Results are matched by name, ignoring case, so a stored "Output" matches "output".
            // With no match, SelectedResult stays null. Unlike UpdateSelectedActivity,
            // initialization neither picks a default nor raises ParameterStateChanged, so the
            // stored state is left untouched.
            SelectedResult = ResultsList.FirstOrDefault(rp => string.Equals(rp.Name, ParameterState.ResultParameterState?.ResultName, StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>
    /// A null activity yields an empty result list. Otherwise the first result is auto-selected.
    /// For example, picking an activity with results A and B selects A and raises a reference to
    /// (its Id, "A").
    /// </summary>
    private async Task UpdateSelectedActivity(ActivityState value)
    {
        SelectedActivity = value;
        ResultsList = SelectedActivity?.ResultIds
                          .Select(r => State.Value.ResultContainer.GetByKey(r))
                          .Where(x => x != null)
                      ?? Array.Empty<ActivityResultState>();

        SelectedResult = ResultsList.FirstOrDefault();
        // Returning here leaves the parent's stored reference unchanged, even though the combos
        // now show the new activity with no result.
        if (SelectedActivity == null || SelectedResult == null)
        {
            return;
        }
        
        // The `with` copy keeps every other field of the parameter state and replaces only the
        // result reference.
        await ParameterStateChanged.InvokeAsync(ParameterState with
        {
            ResultParameterState = new ActivityResultParameterState(SelectedActivity.Id, SelectedResult.Name)
        });
    }

    private async Task UpdateSelectedResult(ActivityResultState value)
    {
        SelectedResult = value;
        // Clearing the result combo to null therefore does not clear the stored reference.
        if (SelectedActivity == null || SelectedResult == null)
        {
            return;
        }
        
        await ParameterStateChanged.InvokeAsync(ParameterState with
        {
            ResultParameterState = new ActivityResultParameterState(SelectedActivity.Id, SelectedResult.Name)
        });
    }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "row mb-3");
        __builder.OpenElement(2, "label");
        // Unlike the text and number editors, this label never gets the "required" class.
        __builder.AddAttribute(3, "class", "col-3 col-form-label form-label");
        __builder.AddAttribute(4, "for", "parameter-" + ParameterState.Name);

        if (ParameterState.DisplayMetadata.DisplayNameAsIs)
        {
            __builder.AddContent(5, ParameterState.Name);
        }
        else
        {
            __builder.AddContent(6, Localizer[ParameterState.DisplayMetadata.ParameterLocalizedKey]);
        }

        __builder.CloseElement();
        __builder.AddMarkupContent(7, "\n    ");
        __builder.OpenElement(8, "div");
        __builder.AddAttribute(9, "class", "col-3");
        // Both combo boxes show each item's Name property. Only the activity combo filters as the
        // user types, using a substring match.
        __builder.OpenComponent<DevExpress.Blazor.DxComboBox<ActivityState, ActivityState>>(10);
        __builder.AddComponentParameter(11, "Data", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<IEnumerable<ActivityState>>(ActivityStates));
        __builder.AddComponentParameter(12, "TextFieldName", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>("Name"));
        __builder.AddComponentParameter(13, "FilteringMode", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<DevExpress.Blazor.DataGridFilteringMode>(DevExpress.Blazor.DataGridFilteringMode.Contains));
        __builder.AddComponentParameter(14, "CssClass", "form-control dx-combo");
        // The null-forgiving operators only silence warnings. The combo receives null when no
        // activity is selected.
        __builder.AddComponentParameter(15, "Value", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<ActivityState>(SelectedActivity!));
        __builder.AddComponentParameter(16, "ValueChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<ActivityState>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<ActivityState>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback<ActivityState>(this, UpdateSelectedActivity, SelectedActivity!))));
        __builder.AddComponentParameter(17, "ValueExpression", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Linq.Expressions.Expression<System.Func<ActivityState>>>(() => SelectedActivity!));
        __builder.CloseComponent();
        __builder.CloseElement();
        __builder.AddMarkupContent(18, "\n    ");
        __builder.OpenElement(19, "div");
        __builder.AddAttribute(20, "class", "col-6");
        __builder.OpenComponent<DevExpress.Blazor.DxComboBox<ActivityResultState, ActivityResultState>>(21);
        __builder.AddComponentParameter(22, "Data", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<IEnumerable<ActivityResultState>>(ResultsList));
        __builder.AddComponentParameter(23, "TextFieldName", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>("Name"));
        __builder.AddComponentParameter(24, "CssClass", "form-control dx-combo");
        __builder.AddComponentParameter(25, "Value", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<ActivityResultState>(SelectedResult!));
        __builder.AddComponentParameter(26, "ValueChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<ActivityResultState>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<ActivityResultState>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback<ActivityResultState>(this, UpdateSelectedResult, SelectedResult!))));
        __builder.AddComponentParameter(27, "ValueExpression", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Linq.Expressions.Expression<System.Func<ActivityResultState>>>(() => SelectedResult!));
        __builder.CloseComponent();
        __builder.CloseElement();
        __builder.CloseElement();
    }

    [Microsoft.AspNetCore.Components.InjectAttribute] private IFileVersionProvider FileVersionProvider { get; set; }
}
