/*
 * Backs a settings modal for editing a workflow's name, description, access group and parameter
 * list. A ShowSettingsModal action loads these fields and deep-clones the parameters into a draft
 * list, so adding and removing only touches the draft until SaveChanges publishes it, refreshes
 * the parameter buffer and dispatches an update action. An EditContext built on the component
 * checks draft parameter names for duplicates on validation requests and field changes. Access
 * groups are fetched at initialization, with a preselection read from a cookie.
 */
using System.ComponentModel.DataAnnotations;
using Fluxor;
using Fluxor.Blazor.Web.Components;
using EVVIVIO.Master.Common.Enums;
using Master.Services.WorkflowsUI.Dropdowns;
using Master.Store.WorkflowCanvasUseCase.Models.ParameterDefinitions;
using Master.Store.WorkflowFormUseCase;
using EVVIVIO.Master.Workflows.Contracts.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.Extensions.Localization;

namespace Master.Pages.Workflows.Components.DiagramForm;

public sealed partial class WorkflowFormModal : FluxorComponent
{
    [Inject] private IDispatcher Dispatcher { get; set; } = null!;
    [Inject] private IState<WorkflowFormState> FormState { get; set; } = null!;
    [Inject] private IDropdownLookupService DropdownLookupService { get; set; } = null!;
    [Inject] private IFileVersionProvider FileVersionProvider { get; set; } = null!;
    [Inject] private IStringLocalizer<Shared.SharedResource> Localizer { get; set; } = null!;
    [Inject] private IHttpContextAccessor HttpContextAccessor { get; set; } = null!;
    [Inject] private WorkflowParametersBuffer WorkflowParametersCache { get; set; } = null!;

    private FieldIdentifier _fieldIdentifier;
    private ValidationMessageStore? _messageStore;
    private EditContext? _editContext;

    [Required] private string SchemaName { get; set; } = "";

    private string SchemaDescription { get; set; } = "";
    private long? AccessGroupId { get; set; }

    public List<WorkflowParameterState> Parameters { get; set; } = [];
    private List<WorkflowParameterState> DraftParameters { get; set; } = [];

    private List<DropdownEntry.IdTitle> AccessGroups { get; set; } = [];
    private DropdownEntry.IdTitle? AccessGroupsSelectedValue { get; set; }
    
    protected override void OnInitialized()
    {
        base.OnInitialized();
        _editContext = new EditContext(this);
        // Duplicate-name errors are attached to the Parameters field, so messages bound to that
        // field show them.
        _fieldIdentifier = new FieldIdentifier(this, nameof(Parameters));
        _messageStore = new ValidationMessageStore(_editContext);

        _editContext.OnValidationRequested += (_, _) => ValidateParameters();
        _editContext.OnFieldChanged += (_, _) => ValidateParameters();

        SubscribeToAction<WorkflowFormActions.ShowSettingsModal>(action =>
        {
            (SchemaName, SchemaDescription, AccessGroupId, Parameters) = action;
            
            // Matches against the list loaded in OnInitializedAsync; if it is empty or lacks the
            // id, the selection becomes null.
            AccessGroupsSelectedValue = AccessGroups.FirstOrDefault(x => x.Id == AccessGroupId);
            
            // Create deep clones to protect actual parameter values from modal mutation
            DraftParameters = Parameters.Select(p => p.DeepClone()).ToList();
            
            // Drops errors left over from a previous opening of the modal.
            _messageStore?.Clear();
        });
    }

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();
        WorkflowParametersCache.Clear();
        
        var data = await DropdownLookupService.FetchDropdownValuesAsync(
            new DropdownDataLookupSource.AccessGroups(PermissionEnum.ModifyEntity), false, new Dictionary<string, ActivityDefinition>(), CancellationToken.None);
        AccessGroups = data.Cast<DropdownEntry.IdTitle>().ToList();
        
        // A missing or non-numeric cookie fails TryParse and leaves the selection unchanged; a
        // numeric id not in the list sets it to null.
        var cookieValue = HttpContextAccessor.HttpContext?.Request.Cookies["GlobalFilterForAccessGroup"];
        if (long.TryParse(cookieValue, out var selectedAccessGroup))
        {
            AccessGroupsSelectedValue =
                AccessGroups.FirstOrDefault(g => g.Id == selectedAccessGroup);
        }
    }
    
    private void SetAccessGroupValue(DropdownEntry.IdTitle value)
    {
        AccessGroupsSelectedValue = value;
    }
    

    private void AddParameter(WorkflowParameterState parameter)
    {
        DraftParameters.Add(parameter);
        StateHasChanged();
        // Only notifies validation listeners; the duplicate check itself reruns on validation
        // requests or field changes.
        _editContext?.NotifyValidationStateChanged();
    }

    public void RemoveParameter(WorkflowParameterState parameter)
    {
        DraftParameters.Remove(parameter);
        StateHasChanged();
        _editContext?.NotifyValidationStateChanged();
    }

    private void SaveChanges()
    {
        // Assigns the draft list itself, so Parameters and DraftParameters share one list until
        // the next ShowSettingsModal clones again.
        Parameters = DraftParameters;

        WorkflowParametersCache.Update(Parameters);

        Dispatcher.Dispatch(new WorkflowFormActions.UpdateWorkflowMetadataAction(
            new WorkflowFormState(SchemaName, SchemaDescription, AccessGroupsSelectedValue?.Id, Parameters, "none;", "", false)));

        _messageStore?.Clear();
    }

    private void CloseModal()
    {
        Dispatcher.Dispatch(new WorkflowFormActions.CloseSettingsModal());
    }

    private void ValidateParameters()
    {
        // Guards calls arriving before OnInitialized has created the context and store.
        if (_messageStore is null || _editContext is null)
        {
            return;
        }
        
        _messageStore.Clear();

        var hasDuplicates = HasDuplicateNames();
        if (hasDuplicates)
        {
            // One message covers all duplicates, however many names repeat.
            _messageStore.Add(_fieldIdentifier, Localizer["UniqueParameterNameValidation"]);
        }

        _editContext.NotifyValidationStateChanged();
    }

    private bool HasDuplicateNames()
    {
        var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        foreach (var name in DraftParameters.Select(p => p.Name))
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                continue;
            }

            // Names are trimmed and compared ignoring case, so "Amount" and " amount " count as
            // duplicates; blank names were skipped above and never clash.
            if (!names.Add(name.Trim()))
            {
                return true;
            }
        }

        return false;
    }
}
