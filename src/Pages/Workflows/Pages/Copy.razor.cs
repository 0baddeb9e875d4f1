/*
 * Loads an existing workflow schema and lets the user save a renamed copy of it as a new schema.
 * After the first render it fetches the source by id, or sends the user to the 404 page if the
 * source is not found. It then pre-fills the form and loads the access-group options. On submit it
 * creates a new workflow that reuses the source's activity sequence. It then navigates to the new
 * schema's edit page, or to the schema list if no id comes back.
 */
using System.ComponentModel.DataAnnotations;
using DevExpress.Blazor;
using Master.Resources;
using Master.Services.WorkflowsUI.Dropdowns;
using Master.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.Extensions.Localization;
using EVVIVIO.Master.Common.Infrastructure.Exceptions;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Workflows;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Workflows.Contracts.Models;

namespace Master.Pages.Workflows.Pages;

[Authorize(Policy = nameof(PermissionEnum.WorkflowCreate))]
public sealed partial class Copy : ComponentBase
{
    /// <summary>
    /// Id of the schema being copied; it is read only once, after the first render.
    /// </summary>
    [Parameter]
    public long SourceWorkflowSchemaId { get; set; }

    [Inject] private NavigationManager NavigationManager { get; set; } = null!;
    [Inject] private IWorkflowListService WorkflowListService { get; set; } = null!;
    [Inject] private IStringLocalizer<SharedResource> Localizer { get; set; } = null!;
    [Inject] private IDropdownLookupService DropdownLookupService { get; set; } = null!;

    [Required(ErrorMessageResourceType = typeof(ValidationMessages), ErrorMessageResourceName = nameof(ValidationMessages.RequiredAttribute)),
     Display(Name = nameof(Name), ResourceType = typeof(ValidationMessages))]
    public string Name { get; set; } = string.Empty;

    public string? Description { get; set; } = null;
    public DropdownEntry.IdTitle? AccessGroupSelectedValue { get; set; }

    /// <summary>
    /// Options for the access-group picker; the list stays empty until the first render has loaded
    /// them.
    /// </summary>
    private List<DropdownEntry.IdTitle> _accessGroups = [];

    /// <summary>
    /// Stays null until the source has loaded, so OnSubmitAsync ignores any submit that happens
    /// before then.
    /// </summary>
    private ActivitySequenceModel? _sourceActivitySequence;

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The data is fetched only once, and the StateHasChanged call below is needed so the
        // values set here show in the form.
        if (firstRender)
        {
            WorkflowModelEdit sourceSchema;
            try
            {
                sourceSchema = await WorkflowListService.GetByIdAsync(SourceWorkflowSchemaId);
            }
            catch (ItemNotFoundException)
            {
                // Returns without filling any fields, so _sourceActivitySequence stays null.
                NavigationManager.NavigateTo("/Error/404", false, false);
                return;
            }

            // For example, a source named "Invoice" becomes "Invoice (copy)".
            Name = sourceSchema.Name + " (copy)";
            Description = sourceSchema.Description;
            _sourceActivitySequence = sourceSchema.ActivitySequence;

            var accessGroups = await DropdownLookupService.FetchDropdownValuesAsync(
                new DropdownDataLookupSource.AccessGroups(PermissionEnum.WorkflowList),
                false,
                new Dictionary<string, ActivityDefinition>(),
                CancellationToken.None);
            // Cast throws if any entry is not an IdTitle.
            _accessGroups = accessGroups.Cast<DropdownEntry.IdTitle>().ToList();

            if (sourceSchema.AccessGroupId.HasValue)
            {
                // If the source's group is not among the fetched options, the selection stays null
                // and the copy is saved without a group.
                AccessGroupSelectedValue = _accessGroups.FirstOrDefault(x => x.Id == sourceSchema.AccessGroupId.Value);
            }

            StateHasChanged();
        }

        await base.OnAfterRenderAsync(firstRender);
    }

    private async Task OnSubmitAsync()
    {
        if (_sourceActivitySequence == null)
        {
            return;
        }

        var newItem = new WorkflowModelNew
        {
            Name = Name,
            Description = Description,
            AccessGroupId = AccessGroupSelectedValue?.Id,
            ActivitySequence = _sourceActivitySequence
        };

        var newId = await WorkflowListService.CreateAsync(newItem);
        // A null id leads to the list page instead of an edit page.
        if (newId != null)
        {
            NavigationManager.NavigateTo($"/WorkflowSchemas/Edit/{newId.Value}", false, false);
        }
        else
        {
            NavigationManager.NavigateTo("/WorkflowSchemas", false, false);
        }
    }
}
