/*
 * A Blazor modal for editing a workflow's name, description, access group and parameter list, with
 * state shared through Fluxor. Opening it with a ShowSettingsModal action loads the values into
 * fields and deep-clones the parameters into a draft list. Adds and removes change only that draft
 * until SaveChanges commits it, refreshes the parameters buffer and dispatches the metadata
 * update. An EditContext over the component reports duplicate parameter names, and access groups
 * load once at startup, preselected from a cookie.
 */
using DevExpress.Blazor;
using DevExpress.Data.Extensions;
using Fluxor;
using Fluxor.Blazor.Web.Components;
using Master.Services.WorkflowsUI.Dropdowns;
using Master.Store.WorkflowCanvasUseCase.Models.ParameterDefinitions;
using Master.Store.WorkflowFormUseCase;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.Extensions.Localization;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Workflows.Contracts.Models;
using System.ComponentModel.DataAnnotations;

namespace Master.Pages.Workflows.Components.DiagramForm
{
	public sealed partial class WorkflowFormModal : FluxorComponent
	{
		private FieldIdentifier _fieldIdentifier;
		private ValidationMessageStore _messageStore;
		private EditContext _editContext;

		[Inject] private IDispatcher Dispatcher { get; set; }
		[Inject] private IState<WorkflowFormState> FormState { get; set; }
		[Inject] private IDropdownLookupService DropdownLookupService { get; set; }
		[Inject] IStringLocalizer<Shared.SharedResource> Localizer { get; set; }
		[Inject] IFileVersionProvider FileVersionProvider { get; set; }
		[Inject] IHttpContextAccessor HttpContextAccessor { get; set; }
		[Inject] WorkflowParametersBuffer WorkflowParametersCache { get; set; }


		[Required] private string SchemaName { get; set; } = "";
		private string SchemaDescription { get; set; } = "";
		public List<WorkflowParameterState> Parameters { get; set; } = [];
		private List<WorkflowParameterState> DraftParameters { get; set; } = [];
		private List<DropdownEntry.IdTitle> AccessGroups { get; set; } = [];
		private long? AccessGroupId { get; set; }
		private DropdownEntry.IdTitle AccessGroupsSelectedValue { get; set; }

		protected override void OnInitialized()
		{
			base.OnInitialized();

			// Both hooks run the same duplicate check, so the error shows both on submit and after
			// any field edit.
			_editContext = new EditContext(this);
			// Validation messages attach to the Parameters field, so a summary or message bound to
			// it displays them.
			_fieldIdentifier = new FieldIdentifier(this, nameof(Parameters));
			_messageStore = new ValidationMessageStore(_editContext);
			_editContext.OnValidationRequested += (_, _) => ValidateParameters();
				_editContext.OnFieldChanged += (_, _) => ValidateParameters();

			SubscribeToAction<WorkflowFormActions.ShowSettingsModal>(
				action =>
				{
					action.Deconstruct(
						out var schemaName,
						out var schemaDescription,
						out var accessGroupId,
						out var parameters);

					SchemaName = schemaName;
					SchemaDescription = schemaDescription;
					AccessGroupId = accessGroupId;
					Parameters = parameters;
					// This matches against groups loaded in OnInitializedAsync; an id with no
					// loaded match gives null.
					AccessGroupsSelectedValue =
						AccessGroups.FirstOrDefault(
							x => x.Id == AccessGroupId);
					// Deep clones let the user edit drafts while Parameters keeps the values
					// received in the action.
					DraftParameters =
						[.. Parameters.Select(p => p.DeepClone())];

					// Drops messages left over from an earlier opening of the modal.
					_messageStore?.Clear();
				});
		}

		protected override async Task OnInitializedAsync()
		{
			await base.OnInitializedAsync();

			WorkflowParametersCache.Clear();

			var dataItems =
				await DropdownLookupService
				.FetchDropdownValuesAsync(
				new DropdownDataLookupSource.AccessGroups(
					PermissionEnum.RuleModification),
				false,
				new Dictionary<string, ActivityDefinition>(),
				CancellationToken.None);

			// Cast throws if any returned entry is not an IdTitle.
			AccessGroups = [.. dataItems.Cast<DropdownEntry.IdTitle>()];

			var selectedAccessGroupFromGlobal = HttpContextAccessor.HttpContext?.Request.Cookies["GlobalFilterForAccessGroup"];
			// A missing or non-numeric cookie fails the parse and leaves the selection unchanged.
			if (long.TryParse(selectedAccessGroupFromGlobal, out var selectedAccessGroup))
			{
				AccessGroupsSelectedValue = AccessGroups.FirstOrDefault(g => g.Id == selectedAccessGroup);
			}
		}

		private void SetAccessGroupValue(DropdownEntry.IdTitle value) =>
			AccessGroupsSelectedValue = value;

		private void AddParameter(WorkflowParameterState parameter)
		{
			DraftParameters.Add(parameter);
			StateHasChanged();
			// This refreshes displayed messages only; the duplicate check reruns on a field change
			// or validation request.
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
			// Parameters takes the draft list itself, not a copy.
			Parameters = DraftParameters;

			WorkflowParametersCache.Update(Parameters);

			// A cleared selection sends a null access group id; the last three state values are
			// fixed here.
			Dispatcher.Dispatch(new WorkflowFormActions.UpdateWorkflowMetadataAction(new WorkflowFormState(SchemaName, SchemaDescription, AccessGroupsSelectedValue?.Id, Parameters, "none;", "", false)));

			_messageStore?.Clear();
		}

		private void CloseModal()
		{
			Dispatcher.Dispatch(new WorkflowFormActions.CloseSettingsModal());
		}

		private void ValidateParameters()
		{
			if (_messageStore is null || _editContext is null)
			{
				return;
			}

			_messageStore.Clear();

			var hasDuplicates = HasDuplicateNames();

			if (hasDuplicates)
			{
				_messageStore.Add(_fieldIdentifier, Localizer[nameof(Shared.SharedResource.UniqueParameterNameValidation)]);
			}

			_editContext.NotifyValidationStateChanged();
		}

		private bool HasDuplicateNames()
		{
			HashSet<string> names = new(StringComparer.OrdinalIgnoreCase);

			// Blank or whitespace names are skipped, and others are trimmed and compared ignoring
			// case, so "Amount" and " amount " count as duplicates.
			foreach (string? rawName in DraftParameters.Select(p => p.Name))
			{
				if (!string.IsNullOrWhiteSpace(rawName))
				{
					var name = rawName.Trim();
					var added = names.Add(name);
					if (!added)
					{
						// Stops at the first repeat, since one is enough to fail validation.
						return true;
					}
				}
			}

			return false;
		}
	}
}
