/*
 * Edits one workflow parameter whose value can come from one of four sources: typed user input, a
 * previous block's result, an RPA parameter or a workflow parameter. On initialization it loads
 * dropdown entries for the current source through the lookup service, keeping them in the state's
 * EntriesCache, and preselects the entry that matches the stored value. Changing the source resets
 * the value, refetches entries and raises ParameterStateChanged; picking an entry or typing writes
 * into ParameterState in place and then raises the same callback. The render tree shows the name,
 * a source-type combo, a value editor that depends on the source, and an optional remove button.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using DevExpress.Blazor;
using Fluxor;
using Master.Services.WorkflowsUI.Dropdowns;
using Master.Store.ActivityDefinitionsUseCase;
using Master.Store.WorkflowCanvasUseCase.Models;
using Master.Store.WorkflowCanvasUseCase.Models.ParameterDefinitions;
using static Master.Store.WorkflowCanvasUseCase.Models.ParameterDefinitions.ActivityParameterState;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using EVVIVIO.Master.Workflows.Contracts.Models.Parameters;

namespace Master.Pages.Workflows.Components.Blocks.Parameters;

public class MultipleSourceParameter : ParameterComponentBase
{
    [Parameter]
    public MultipleSourcesPicker ParameterState { get; set; } = null!;

    [Parameter]
    public EventCallback<MultipleSourcesPicker> ParameterStateChanged { get; set; }

    [Inject]
    private IDropdownLookupService LookupService { get; set; } = null!;

    [Inject]
    private IState<ActivityDefinitionsCacheState> ActivityDefinitionsCache { get; set; } = null!;

    [Inject]
    private IFileVersionProvider FileVersionProvider { get; set; } = null!;
    
    
    // Children properties
    private List<DropdownEntry>? Data { get; set; }
    
    /// <summary>
    /// Mirrors ParameterState.MultiSourceValue.SourceType. It is set on init and on every source
    /// change, and UpdateSelectedValue uses it to build the empty value when the selection is
    /// cleared.
    /// </summary>
    private ParameterSourceTypes SelectedSourceType { get; set; }
    private DropdownEntry? SelectedValue { get; set; }
    
    // Infrastructure

    private IEnumerable<SourceTypeItem> _sourceTypeItems = null!;
    private IEnumerable<SourceTypeItem> SourceTypeItems
    {
        get
        {
            // The ??= builds the list on the first access only. The localized label falls back to
            // the enum name when the lookup gives null.
            return _sourceTypeItems ??= Enum.GetValues<ParameterSourceTypes>()
                .Where(x => x is ParameterSourceTypes.UserInput or ParameterSourceTypes.ResultOfPreviousBlock or ParameterSourceTypes.RpaParameter or ParameterSourceTypes.WorkflowParameter)
                .Select(x => new SourceTypeItem(x, Localizer[$"MultipleSourceValue_{x}"] ?? x.ToString()));
        }
    }
        
    /// <summary>
    /// The property names must match the "Text" and "Value" strings passed as TextFieldName and
    /// ValueFieldName to the source-type combo.
    /// </summary>
    record SourceTypeItem(ParameterSourceTypes Value, string Text);

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();
        
        // Get data if exists already
        var entriesCache = ParameterState.EntriesCache ??= await LoadDataAsync();
        Data = ParameterState.EntriesCache;
        // Preselects the entry that matches the stored value, or null when none matches.
        SelectedValue = SelectFromData(Data);
        SelectedSourceType = ParameterState.MultiSourceValue.SourceType;
    }
    
    
    // Actions
    
    private async Task SelectSourceType(ParameterSourceTypes value)
    {
        // Set before any await so the combo reflects the new type while entries load.
        SelectedSourceType = value;
        
        // Wipe the values when changing
        MultiSourceValue newValue = value switch
        {
            ParameterSourceTypes.RpaParameter => new MultiSourceValue.RpaParameter(null),
            ParameterSourceTypes.ResultOfPreviousBlock => new MultiSourceValue.ActivityResult(null),
            ParameterSourceTypes.UserInput => new MultiSourceValue.Value(null),
            ParameterSourceTypes.WorkflowParameter => new MultiSourceValue.WorkflowParameter(null),
            _ => throw new ArgumentOutOfRangeException(nameof(value), value, null)
        };
        // Clears both the value and the display text before fetching, so no value from the old
        // source survives the switch.
        UpdateValue(newValue, null);
        
        // Fetch the data as well
        var entries = await LoadDataAsync();
        // If the source type changed again while this fetch was awaited, these entries belong to
        // an older choice and are dropped; no change notification is raised in that case.
        if (ParameterState.MultiSourceValue.SourceType != value)
            return;
        ParameterState.EntriesCache = entries;
        Data = ParameterState.EntriesCache;
        
        SelectedValue = SelectFromData(Data);

        // The parent is notified only after the new entries are stored, so the state it receives
        // already carries them.
        await ParameterStateChanged.InvokeAsync(ParameterState);
    }
    
    private async Task UpdateSelectedValue(DropdownEntry? value)
    {
        SelectedValue = value;
        
        // Update current state
        switch (value)
        {
            // Each case applies only when the entry kind matches the current value variant. The
            // with expression keeps the variant's other fields, and the entry title becomes the
            // display value.
            case DropdownEntry.IdTitle idTitle when ParameterState.MultiSourceValue is MultiSourceValue.RpaParameter iRpaParameter:
                UpdateValue(iRpaParameter with { RpaParameterId = idTitle.Id }, idTitle.Title);
                break;
            case DropdownEntry.GuidTitle guidTitle when ParameterState.MultiSourceValue is MultiSourceValue.WorkflowParameter workflowParameter:
                UpdateValue(workflowParameter with { ParameterId = guidTitle.Id }, guidTitle.Title);
                break;
            case DropdownEntry.GuidQualifiedTitle iActivityResult when ParameterState.MultiSourceValue is MultiSourceValue.ActivityResult activityResult:
                // The result reference pairs the activity id with the short name of the qualified
                // title; that short name is also shown as the display value.
                UpdateValue(activityResult with { ResultReference = new ActivityResultParameterState(iActivityResult.ActivityId, iActivityResult.QualifiedTitle.ShortName) }, iActivityResult.QualifiedTitle.ShortName);
                break;
            // A null selection, such as one from the combo's clear button, resets to an empty
            // value of the currently selected source type.
            case null:
                UpdateValue(MultiSourceValue.CreateEmpty(SelectedSourceType), null);
                break;
            // A mismatched entry kind leaves the stored value unchanged, although SelectedValue is
            // already set and the callback still fires.
            default:
                break;
        }
        
        await ParameterStateChanged.InvokeAsync(ParameterState);
    }
    
    private async Task UpdateUserInputValue(string userInput)
    {
        // The raw text serves as both the stored value and the display value.
        UpdateValue(new MultiSourceValue.Value(userInput), userInput);
        await ParameterStateChanged.InvokeAsync(ParameterState);
    }
    
    private async Task<List<DropdownEntry>> LoadDataAsync()
    {
        // The lookup source follows the stored value's type. Block results are scoped to the
        // parent model's id, or Guid.Empty when there is no model.
        DropdownDataLookupSource source = ParameterState.MultiSourceValue.SourceType switch
        {
            ParameterSourceTypes.UserInput => new DropdownDataLookupSource.Empty(),
            ParameterSourceTypes.RpaParameter => new DropdownDataLookupSource.RpaParameter(),
            ParameterSourceTypes.ResultOfPreviousBlock => new DropdownDataLookupSource.BlockResults(ParentComponent.Model?.Id ?? Guid.Empty),
            ParameterSourceTypes.WorkflowParameter => new DropdownDataLookupSource.WorkflowParameter(),
            _ => throw new ArgumentOutOfRangeException(nameof(ParameterState.MultiSourceValue.SourceType))
        };
        
        // The activity definitions come from the injected store state. CancellationToken.None
        // means an in-flight fetch cannot be cancelled from here.
        var rawData = await LookupService.FetchDropdownValuesAsync(source, false, ActivityDefinitionsCache.Value.AvailableActivitiesDefinitions, CancellationToken.None);
        return rawData;
    }

    private DropdownEntry? SelectFromData(List<DropdownEntry> entryList)
    {
        // Returns the first entry that matches the stored value, or null when none matches.
        return entryList.FirstOrDefault(v =>
        {
            // A GuidTitle compared while the value is not a WorkflowParameter is matched against
            // ParameterState.Value parsed as a Guid, which becomes Guid.Empty if it does not
            // parse. For activity results, a null ResultReference makes the id comparison false
            // before ResultName is read. Any other combination throws, and the exception leaves
            // FirstOrDefault.
            return v switch
            {
                DropdownEntry.IdTitle idTitle when ParameterState.MultiSourceValue is MultiSourceValue.RpaParameter iRpaParameter =>
                    idTitle.Id == iRpaParameter.RpaParameterId,
                DropdownEntry.GuidTitle guidTitle when ParameterState.MultiSourceValue is MultiSourceValue.WorkflowParameter workflowParameter =>
                    guidTitle.Id == workflowParameter.ParameterId,
                DropdownEntry.GuidTitle guidTitle =>
                    guidTitle.Id == (Guid.TryParse(ParameterState.Value, out var parsedId) ? parsedId : Guid.Empty),
                DropdownEntry.GuidQualifiedTitle iActivityResult when ParameterState.MultiSourceValue is MultiSourceValue.ActivityResult activityResult =>
                    iActivityResult.ActivityId == activityResult.ResultReference?.ActivityId && iActivityResult.QualifiedTitle.ShortName == activityResult.ResultReference.ResultName,
                _ => throw new ArgumentOutOfRangeException(nameof(v))
            };
        });
    }
    
    private void RemoveParameter()
    {
        // Removal is delegated to the parent, which receives this parameter's state.
        ParentComponent.RemoveParameter(ParameterState);
    }
    
    
    // Updaters

    private void UpdateValue(MultiSourceValue value, string? displayValue)
    {
        // Only writes the state; each caller raises ParameterStateChanged itself after calling it.
        ParameterState.MultiSourceValue = value;
        ParameterState.DisplayValue = displayValue;
    }
    
    
    // Rendering

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed literals and are unique across branches, which lets Blazor's
        // diffing match frames between renders.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "row mb-3");

        // Editable names get a textbox; otherwise the name is a static label.
        if (ParameterState.IsNameEditable)
        {
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "col-3");
            builder.OpenComponent<DxTextBox>(4);
            builder.AddComponentParameter(5, "CssClass", "form-control dx-combo");
            builder.AddComponentParameter(6, "Text", ParameterState.Name);
            // Unlike the other updates, a name edit sends a copy made with a with expression and
            // leaves the current state object untouched.
            builder.AddComponentParameter(7, "TextChanged", EventCallback.Factory.Create<string>(this,
                async value => await ParameterStateChanged.InvokeAsync(ParameterState with { Name = value })));
            builder.AddComponentParameter(8, "TextExpression", (Expression<Func<string>>)(() => ParameterState.Name));
            builder.CloseComponent();
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(9, "label");
            builder.AddAttribute(10, "class", "col-3 col-form-label form-label");
            // Links the label to an element id built from "parameter-" and the name.
            builder.AddAttribute(11, "for", "parameter-" + ParameterState.Name);
            builder.AddContent(12, ParameterState.Name);
            builder.CloseElement();
        }

        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "col-3");
        builder.OpenComponent<DxComboBox<SourceTypeItem, ParameterSourceTypes>>(15);
        builder.AddComponentParameter(16, "Data", SourceTypeItems);
        builder.AddComponentParameter(17, "TextFieldName", "Text");
        builder.AddComponentParameter(18, "ValueFieldName", "Value");
        builder.AddComponentParameter(19, "CssClass", "form-control dx-combo dx-validation-disabled");
        builder.AddComponentParameter(20, "Value", SelectedSourceType);
        // Choosing a source runs SelectSourceType, which resets the value and refetches entries.
        builder.AddComponentParameter(21, "ValueChanged", EventCallback.Factory.Create<ParameterSourceTypes>(this, SelectSourceType));
        builder.AddComponentParameter(22, "ValueExpression", (Expression<Func<ParameterSourceTypes>>)(() => SelectedSourceType));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(24, "div");
        // With the remove button present, the widths are 3 + 3 + 4 + 2 = 12 columns; without it, 3
        // + 3 + 6 = 12.
        builder.AddAttribute(25, "class", ParameterState.DisplayMetadata.AllowClear ? "col-4" : "col-6");

        // The editor is chosen by the runtime variant of the stored value, not by
        // SelectedSourceType, so it tracks whatever UpdateValue last wrote.
        switch (ParameterState.MultiSourceValue)
        {
            case MultiSourceValue.Value userValue:
                builder.OpenComponent<DxTextBox>(26);
                builder.AddComponentParameter(27, "CssClass", "form-control dx-combo dx-validation-disabled");
                builder.AddComponentParameter(28, "Text", userValue.UserInput);
                builder.AddComponentParameter(29, "TextChanged", EventCallback.Factory.Create<string>(this, UpdateUserInputValue));
                builder.AddComponentParameter(30, "TextExpression", (Expression<Func<string>>)(() => userValue.UserInput));
                builder.CloseComponent();
                break;
            case MultiSourceValue.ActivityResult or MultiSourceValue.RpaParameter or MultiSourceValue.WorkflowParameter:
                // Data is null only before the initial load completes.
                if (Data != null)
                {
                    builder.OpenComponent<DxComboBox<DropdownEntry, DropdownEntry>>(31);
                    builder.AddComponentParameter(32, "Data", (IEnumerable<DropdownEntry>)Data);
                    builder.AddComponentParameter(33, "TextFieldName", "Title");
                    builder.AddComponentParameter(34, "FilteringMode", DataGridFilteringMode.Contains);
                    builder.AddComponentParameter(35, "ClearButtonDisplayMode", DataEditorClearButtonDisplayMode.Auto);
                    builder.AddComponentParameter(36, "CssClass", "form-control dx-combo dx-validation-disabled");
                    builder.AddComponentParameter(37, "Value", SelectedValue);
                    builder.AddComponentParameter(38, "ValueChanged", EventCallback.Factory.Create<DropdownEntry>(this, UpdateSelectedValue));
                    builder.AddComponentParameter(39, "ValueExpression", (Expression<Func<DropdownEntry?>>)(() => SelectedValue));
                    builder.CloseComponent();
                }
                else
                {
                    // Placeholder shown until the entries arrive.
                    builder.AddMarkupContent(40, "<span class=\"form-text\">Fetching data...</span>");
                }
                break;
            default:
                // Reached for any value variant other than the four handled above.
                builder.AddMarkupContent(41, "<span class=\"form-text text-danger\">Unsupported source type.</span>");
                break;
        }

        builder.CloseElement();

        // The remove button appears only when the parameter's display metadata allows clearing.
        if (ParameterState.DisplayMetadata.AllowClear)
        {
            builder.OpenElement(42, "div");
            builder.AddAttribute(43, "class", "col-2 d-flex flex-row justify-content-center align-items-center");
            builder.OpenElement(44, "button");
            builder.AddAttribute(45, "type", "button");
            builder.AddAttribute(46, "class", "btn btn-close");
            builder.AddAttribute(47, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RemoveParameter));
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    }
}
