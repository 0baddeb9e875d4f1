/*
 * Edits one workflow activity parameter through a dropdown whose entries come from the injected
 * lookup service and are cached on the parameter state's EntriesCache, so re-created components
 * reuse the cache instead of fetching again. On initialization it loads or reuses the entries,
 * then matches the stored selector value against them to restore the selection, falling back to
 * free text when allowed. A user pick goes through SelectComboboxValueAsync, which copies the
 * state record with `with`, fills a fresh TComboboxValue from the entry's id and reports the copy
 * through ParameterStateChanged rather than mutating the bound state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DevExpress.Blazor;
using Master.Pages.Workflows.Components.Modal;
using Master.Services.WorkflowsUI.Dropdowns;
using Master.Store.WorkflowCanvasUseCase.Models;
using Master.Store.WorkflowCanvasUseCase.Models.ParameterDefinitions;
using static Master.Store.WorkflowCanvasUseCase.Models.ParameterDefinitions.ActivityParameterState;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using EVVIVIO.Master.Workflows.Contracts.Models;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Workflows.Contracts.Models.Enums;
using EVVIVIO.Master.Workflows.Contracts.Models.Parameters;
using SelectorData = EVVIVIO.Master.Workflows.Contracts.Models.Parameters.SelectorData;

namespace Master.Pages.Workflows.Components.Blocks.Parameters;

public partial class ComboboxParameter<TComboboxValue> : ParameterComponentBase
    where TComboboxValue : SelectorData, new()
{
    [Parameter]
    public ActivityParameterState.Combobox<TComboboxValue> ParameterState { get; set; } = null!;

    [Parameter]
    public EventCallback<ActivityParameterState.Combobox<TComboboxValue>> ParameterStateChanged { get; set; }

    /// <summary>
    /// Passed to every lookup call made by LoadDataAsync.
    /// </summary>
    [Parameter]
    public CancellationToken CancellationToken { get; set; } = default;
    [Parameter]
    public DataEditorClearButtonDisplayMode ClearButtonDisplayMode { get; set; }

    [Inject]
    private IDropdownLookupService LookupService { get; set; } = null!;
    [Inject]
    private IFileVersionProvider FileVersionProvider { get; set; } = null!;

    private DropdownEntry? SelectedValue { get; set; } = null!;
    private List<DropdownEntry>? DropdownValues { get; set; } = null!;

    protected override async Task OnParametersSetAsync()
    {
        // DropdownValues is only filled once initialization has run, so this reloads when a later
        // parameter set brings a state object with no cache.
        if (ParameterState.EntriesCache == null && DropdownValues != null )
        {
            ParameterState.EntriesCache = await LoadDataAsync();
            DropdownValues = ParameterState.EntriesCache;
            // The previous selection is dropped rather than re-matched against the reloaded list.
            SelectedValue = null;
        }
    }


    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();

        var parameterState = ParameterState;

        var existingCache = parameterState.EntriesCache;
        if (existingCache == null)
        {
            parameterState.EntriesCache = await LoadDataAsync();
        }

        DropdownValues = ParameterState.EntriesCache;

        // A state that disallows clearing overrides whatever display mode the parent passed in.
        if (!ParameterState.AllowClear)
        {
            ClearButtonDisplayMode = DataEditorClearButtonDisplayMode.Never;
        }

        SelectedValue = null;
        // The first matching entry wins and ends the search; if nothing matches, SelectedValue
        // stays null.
        foreach (var s in DropdownValues)
        {
            var isSelected = s switch
            {
                DropdownEntry.IdTitle idTitle =>
                    (ParameterState.ComboboxValue as SelectorData.LongData)?.Value == idTitle.Id ||
                    (ParameterState.ComboboxValue as SelectorData.HttpRequestMethodData)?.RequestMethod == (HttpRequestMethod)idTitle.Id ||
                    (ParameterState.ComboboxValue as SelectorData.HttpRequestContentTypeData)?.ContentType == (HttpRequestContentType)idTitle.Id ||
                    (ParameterState.ComboboxValue as SelectorData.QueueItemPriorityData)?.Priority == (QueueItemPriority)idTitle.Id ||
                    (ParameterState.ComboboxValue as SelectorData.QueueItemStatusData)?.Status == (QueueItemStatus)idTitle.Id ||
                    (ParameterState.ComboboxValue as SelectorData.QueueItemStatusProcessingData)?.ItemStatus == (QueueItemStatusProcessing)idTitle.Id,

                DropdownEntry.GuidTitle guidTitle =>
                    (ParameterState.ComboboxValue as SelectorData.GuidData)?.Value == guidTitle.Id,

                DropdownEntry.GuidQualifiedTitle guidQualifiedTitle =>
                    (ParameterState.ComboboxValue as SelectorData.ActivityResultParameterData)?.Result.ActivityId == guidQualifiedTitle.ActivityId &&
                    (ParameterState.ComboboxValue as SelectorData.ActivityResultParameterData)?.Result.ResultName == guidQualifiedTitle.QualifiedTitle.ShortName,

                DropdownEntry.StringIdTitle stringTitle =>
                    (ParameterState.ComboboxValue as SelectorData.StringData)?.Value == stringTitle.Id,

                _ => false
            };

            if (isSelected)
            {
                SelectedValue = s;
                break;
            }
        }

        // A stored StringData value absent from the list is treated as free text typed earlier.
        if (SelectedValue is null && ParameterState.AllowCustomText)
        {
            var customText = (ParameterState.ComboboxValue as SelectorData.StringData)?.Value;
            if (!string.IsNullOrWhiteSpace(customText))
            {
                // This raises ParameterStateChanged during initialization, not only on user input.
                await HandleCustomText(customText);
            }
        }
    }

    /// <summary>
    /// A null entry clears both the value and the display text; any other entry yields a new
    /// TComboboxValue plus the entry's title as display text, and an unknown entry type throws.
    /// </summary>
    private async Task SelectComboboxValueAsync(DropdownEntry? value)
    {
        SelectedValue = value;
        var finalComboboxValue = value switch
        {
            null => ParameterState with { ComboboxValue = default!, DisplayValue = null },
            DropdownEntry.GuidQualifiedTitle guidQualifiedTitle => ParameterState with { ComboboxValue = new(), DisplayValue = guidQualifiedTitle.QualifiedTitle.ShortName },
            DropdownEntry.GuidTitle guidTitle => ParameterState with { ComboboxValue = new(), DisplayValue = guidTitle.Title },
            DropdownEntry.IdTitle idTitle => ParameterState with { ComboboxValue = new(), DisplayValue = idTitle.Title },
            DropdownEntry.StringIdTitle idTitle => ParameterState with { ComboboxValue = new(), DisplayValue = idTitle.Title },
            var _ => throw new ArgumentOutOfRangeException(nameof(value))
        };
        // Fills the fresh instance in place; when the selector type and entry type do not pair up
        // as listed, no case applies and the value keeps its defaults while DisplayValue is still
        // set.
        switch (finalComboboxValue.ComboboxValue)
        {
            case SelectorData.LongData comboboxValue when value is DropdownEntry.IdTitle valK:
                comboboxValue.Value = valK.Id;
                break;
            case SelectorData.HttpRequestMethodData comboboxValue when value is DropdownEntry.IdTitle valK:
                comboboxValue.RequestMethod = (HttpRequestMethod)valK.Id;
                break;
            case SelectorData.HttpRequestContentTypeData comboboxValue when value is DropdownEntry.IdTitle valK:
                comboboxValue.ContentType = (HttpRequestContentType)valK.Id;
                break;
            case SelectorData.QueueItemPriorityData comboboxValue when value is DropdownEntry.IdTitle valK:
                comboboxValue.Priority = (QueueItemPriority)valK.Id;
                break;
            case SelectorData.QueueItemStatusData comboboxValue when value is DropdownEntry.IdTitle valK:
                comboboxValue.Status = (QueueItemStatus)valK.Id;
                break;
            case SelectorData.QueueItemStatusProcessingData comboboxValue when value is DropdownEntry.IdTitle valK:
                comboboxValue.ItemStatus = (QueueItemStatusProcessing)valK.Id;
                break;
            case SelectorData.StringData comboboxValue when value is DropdownEntry.StringIdTitle valK:
                comboboxValue.Value = valK.Id;
                break;
            case SelectorData.GuidData comboboxValue when value is DropdownEntry.GuidTitle valK:
                comboboxValue.Value = valK.Id;
                break;
            case SelectorData.ActivityResultParameterData comboboxValue when value is DropdownEntry.GuidQualifiedTitle valK:
                // Stores the activity id with the short name, the same pair the matching in
                // OnInitializedAsync compares.
                comboboxValue.Result = new ActivityResultParameterState(valK.ActivityId, valK.QualifiedTitle.ShortName);
                break;
        };
        await ParameterStateChanged.InvokeAsync(finalComboboxValue);
    }

    /// <summary>
    /// Block-result lookups are scoped to the parent component's model id, and mail-folder lookups
    /// to the mail account chosen in a sibling parameter; every other source is passed through
    /// unchanged with a fresh empty definitions map.
    /// </summary>
    private async Task<List<DropdownEntry>> LoadDataAsync()
    {
        return ParameterState.LookupSource switch
        {
            DropdownDataLookupSource.BlockResults blocks =>
                await LookupService.FetchDropdownValuesAsync(blocks with { StartActivityGuid = ParentComponent.Model?.Id }, false, new Dictionary<string, ActivityDefinition>(), CancellationToken),
            DropdownDataLookupSource.PostServerFolders folders =>
                await LookupService.FetchDropdownValuesAsync(folders with { MailAccountId = GetSelectedIdFromSourceParameters<DropdownDataLookupSource.ImapMailAccounts>() }, false, new Dictionary<string, ActivityDefinition>(), CancellationToken),
            _ =>
                await LookupService.FetchDropdownValuesAsync(ParameterState.LookupSource, false, new Dictionary<string, ActivityDefinition>(), CancellationToken)
        };
    }

    /// <summary>
    /// Searches the parent activity's parameters for the first long-valued combobox whose lookup
    /// source is of type T and returns its chosen id; the result is null when there is no model, no
    /// such parameter or no value yet.
    /// </summary>
    private long? GetSelectedIdFromSourceParameters<T>()
        where T : DropdownDataLookupSource
    {
        var selectedProfile = ((WorkflowModal.ActivityModel?)ParentComponent.Model)?.Parameters
            .OfType<ActivityParameterState.Combobox<SelectorData.LongData>>()
            .FirstOrDefault(p => p.LookupSource is T);

        return selectedProfile?.ComboboxValue?.Value;
    }

    private async Task HandleCustomText(string text)
    {
        // Repeats the caller's checks so the method stays correct when called from elsewhere.
        if (!ParameterState.AllowCustomText || string.IsNullOrWhiteSpace(text))
            return;
        
        // Id and title are both the text, so StringData.Value and DisplayValue each become that
        // text.
        var customEntry = new DropdownEntry.StringIdTitle(text, text);
        await SelectComboboxValueAsync(customEntry);
    }
}
