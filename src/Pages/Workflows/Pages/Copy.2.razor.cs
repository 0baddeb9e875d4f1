/*
 * Page component that creates a new workflow schema by copying an existing one. After the first
 * render it loads the source schema named by the route id. It prefills the name, description and
 * access group from that schema and keeps the source activity sequence. Submitting builds a new
 * schema that reuses that sequence, then opens the editor for the created schema or returns to the
 * list.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.Extensions.Localization;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Workflows;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Infrastructure.Exceptions;
using Master.Services.WorkflowsUI.Dropdowns;
using EVVIVIO.Master.Workflows.Contracts.Models;
using System.ComponentModel.DataAnnotations;
using Master.Resources;
using DevExpress.Blazor;

namespace Master.Pages.Workflows.Pages;

[Authorize(Policy = "WorkflowCreate")]
[Route("/WorkflowSchemas/Copy/{SourceWorkflowSchemaId:long}")]
public sealed partial class Copy
{
    /// <summary>
    /// Set only once the source schema has loaded. OnSubmitAsync treats null as not loaded yet and
    /// passes the sequence on unchanged.
    /// </summary>
    private ActivitySequenceModel _sourceActivitySequence;
    /// <summary>
    /// Starts empty so the dropdown can render before the lookup completes.
    /// </summary>
    private List<DropdownEntry.IdTitle> _accessGroups = new();

    [Inject] private IFileVersionProvider FileVersionProvider { get; set; } = null!;

    [Parameter] public long SourceWorkflowSchemaId { get; set; }
    [Inject] private NavigationManager NavigationManager { get; set; } = null!;
    [Inject] private IWorkflowListService WorkflowListService { get; set; } = null!;
    [Inject] private IStringLocalizer<Shared.SharedResource> Localizer { get; set; } = null!;
    [Inject] private IDropdownLookupService DropdownLookupService { get; set; } = null!;

    [Required(ErrorMessageResourceType = typeof(ValidationMessages), ErrorMessageResourceName = "RequiredAttribute")]
    [Display(Name = "Name", ResourceType = typeof(ValidationMessages))]
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; } = null;
    public DropdownEntry.IdTitle? AccessGroupSelectedValue { get; set; } = null;

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Loading runs only after the first render, so StateHasChanged is called at the end to
        // show the loaded values.
        if (firstRender)
        {
            WorkflowModelEdit sourceSchema;
            try
            {
                 sourceSchema = await WorkflowListService.GetByIdAsync(SourceWorkflowSchemaId);
            }
            catch (ItemNotFoundException)
            {
                // A missing source schema redirects to the 404 page and leaves every field
                // unfilled.
                NavigationManager.NavigateTo("/Error/404");
                return;
            }
            
            // For example, a source named "Invoice approval" becomes "Invoice approval (copy)".
            Name = sourceSchema.Name + " (copy)";
            Description = sourceSchema.Description;
            _sourceActivitySequence = sourceSchema.ActivitySequence;
            var dropdownEntries = await DropdownLookupService.FetchDropdownValuesAsync(
                new DropdownDataLookupSource.AccessGroups(PermissionEnum.Create),
                isMandatory: false,
                new Dictionary<string, ActivityDefinition>());
            // Cast throws if any returned entry is not an IdTitle.
            _accessGroups = dropdownEntries.Cast<DropdownEntry.IdTitle>().ToList();
            if (sourceSchema.AccessGroupId.HasValue)
            {
                // If the source group is not among the options with Create permission, the
                // selection stays null and the copy is saved without an access group.
                AccessGroupSelectedValue = _accessGroups
                    .FirstOrDefault(x => x.Id == sourceSchema.AccessGroupId.Value);
            }

            StateHasChanged();
        }

        await base.OnAfterRenderAsync(firstRender);
    }

    private async Task OnSubmitAsync()
    {
        // Blocks submits before loading has finished or after a 404 redirect.
        if (_sourceActivitySequence == null)
        {
            return;
        }

        var model = new WorkflowModelNew
        {
            Name = Name,
            Description = Description,
            AccessGroupId = AccessGroupSelectedValue?.Id,
            ActivitySequence = _sourceActivitySequence
        };

        long? id = await WorkflowListService.CreateAsync(model);

        // A null id sends the user back to the schema list instead of the editor.
        if (id is not null)
        {
            NavigationManager.NavigateTo($"/WorkflowSchemas/Edit/{id}");
        }
        else
        {
            NavigationManager.NavigateTo("/WorkflowSchemas");
        }
    }
}
