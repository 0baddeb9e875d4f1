/*
 * Renders the observable-entity part of an event subscription form: entity type, observable entity
 * and its status, each in a FormField inside one FormSection. In read-only mode each field shows
 * the selected item's text; otherwise it renders radio or select inputs named after the Data.*
 * properties. Changing the entity type posts to the server through htmx and replaces the whole
 * fieldset with the response. When a Wizard is supplied, values belonging to other steps are
 * written as hidden inputs so they are posted along with these fields. Error flags appear only
 * when ShowValidation is set.
 */
using System.Collections.Generic;
using System.Linq;
using Master.HtmlHelpers;
using Master.Pages.Common.Elements;
using Master.Pages.Common.Wizard.Models;
using Master.Pages.WorkDefinitions.Components;
using Master.Shared;
using Master.ViewModels.Utils;
using Master.ViewModels.WorkDefinitions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.Extensions.Localization;
using EVVIVIO.Master.EventHandling.Contracts.Models;

namespace Master.Pages.EventSubscriptions;

/// <summary>
/// Component for Observable Entity Configuration fieldset
/// </summary>
public class ObservableEntityConfigurationFieldset : OobSwappableComponent
{
	[Parameter, EditorRequired]
	public EventSubscriptionApiModel Data { get; set; }

	[Parameter, EditorRequired]
	public List<SelectListItem> EntityTypeList { get; set; } = new();

	[Parameter, EditorRequired]
	public List<SelectListItem> ObservableEntityList { get; set; } = new();

	[Parameter, EditorRequired]
	public List<SelectListItem> ObservableEntityStatusList { get; set; } = new();

	[Parameter]
	public List<SelectListItem> AccessGroupsList { get; set; } = new();

	[Parameter]
	public List<SelectListItem> HandlerTypeList { get; set; } = new();

	[Parameter]
	public List<SelectListItem> TargetEntityList { get; set; } = new();

	[Parameter]
	public List<AccessGroupSelectListItem> RpaParameterSelectList { get; set; } = new();

	[Parameter]
	public List<WorkDefinitionParamViewModel> TargetEntityParams { get; set; } = new();

	/// <summary>
	/// Whether the form is in read-only/details mode - displays text values instead of inputs
	/// </summary>
	[Parameter]
	public bool IsDisabled { get; set; }

	[Parameter]
	public WizardModel? Wizard { get; set; }

	[Parameter]
	public bool ShowValidation { get; set; } = false;

	[Inject]
	private IStringLocalizer<SharedResource> Localizer { get; set; }

	[Inject]
	private IFileVersionProvider FileVersionProvider { get; set; }
    
	// Helper to get text from selected item in a list
	private static string GetSelectedText<T>(List<T> items) where T : SelectListItem
	{
		// Takes the first Selected item's text; with none selected or an empty list it falls back
		// to "-" for display.
		return items.FirstOrDefault(i => i.Selected)?.Text ?? "-";
	}

	// Emits a hidden input using four consecutive sequence numbers
	private static void AddHiddenInput(RenderTreeBuilder builder, int sequence, string name, object value)
	{
		// Consumes sequence through sequence+3, so calls must be spaced at least four apart; the
		// callers step by five, and the last call at 29 fills 29 to 32, leaving 33 for the first
		// field.
		builder.OpenElement(sequence, "input");
		builder.AddAttribute(sequence + 1, "type", "hidden");
		builder.AddAttribute(sequence + 2, "name", name);
		builder.AddAttribute(sequence + 3, "value", value);
		builder.CloseElement();
	}

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenComponent<FormSection>(0);
		// The fieldset is FormSection's child content, so BuildFieldset's sequence numbers only
		// need to be unique within that fragment.
		builder.AddAttribute(1, "ChildContent", (RenderFragment)BuildFieldset);
		builder.CloseComponent();
	}

	private void BuildFieldset(RenderTreeBuilder builder)
	{
		builder.OpenElement(2, "fieldset");
		// This id is the htmx swap target below; renaming it here without changing hx-target
		// breaks the entity-type refresh.
		builder.AddAttribute(3, "id", "ObservableEntityConfigurationFieldsetId");

		// In wizard mode the values of the other steps travel along as hidden inputs
		if (Wizard != null)
		{
			// Only these six properties are carried as hidden inputs; the three fields of this
			// fieldset are rendered as visible inputs below.
			AddHiddenInput(builder, 4, "Data.Name", Data.Name);
			AddHiddenInput(builder, 9, "Data.Description", Data.Description);
			AddHiddenInput(builder, 14, "Data.AccessGroupId", Data.AccessGroupId);
			// Written as True/False text so it binds back to a bool when posted.
			AddHiddenInput(builder, 19, "Data.IsActive", Data.IsActive ? "True" : "False");
			AddHiddenInput(builder, 24, "Data.HandlerType", Data.HandlerType);
			AddHiddenInput(builder, 29, "Data.ActionEntityId", Data.ActionEntityId);
		}

		// Observable entity type
		builder.OpenComponent<FormField>(33);
		builder.AddComponentParameter(34, "Label", Localizer["EventSubscriptions_ObservableEntityType"].Value);
		builder.AddComponentParameter(35, "InputId", "Data.ObservableEntityType");
		builder.AddComponentParameter(36, "IsRequired", true);
		builder.AddAttribute(37, "ChildContent", (RenderFragment)(content =>
		{
			content.OpenElement(38, "div");
			// On change htmx posts and swaps the entire fieldset (outerHTML) with the response, so
			// the reply needs a fieldset with the same id for later changes to keep working.
			content.AddAttribute(39, "hx-trigger", "change");
			content.AddAttribute(40, "hx-post", "/EventSubscriptions/UpdateObservableEntity");
			content.AddAttribute(41, "hx-target", "#ObservableEntityConfigurationFieldsetId");
			content.AddAttribute(42, "hx-swap", "outerHTML");
			// Read-only mode still emits the htmx wrapper, but it holds only a text span with no
			// input to raise a change.
			if (IsDisabled)
			{
				content.OpenElement(43, "span");
				content.AddAttribute(44, "class", "form-field__value");
				// Only the entity type's text goes through the localizer; the entity and status
				// values are shown as stored in their lists.
				content.AddContent(45, Localizer[GetSelectedText(EntityTypeList)].Value);
				content.CloseElement();
			}
			else
			{
				content.OpenComponent<HtmxRadio<SelectListItem>>(46);
				content.AddComponentParameter(47, "Name", "Data.ObservableEntityType");
				content.AddComponentParameter(48, "Items", EntityTypeList);
				content.CloseComponent();
			}
			content.CloseElement();
		}));
		builder.CloseComponent();

		builder.AddMarkupContent(49, "\r\n\r\n\t\t");

		// Observable entity
		builder.OpenComponent<FormField>(50);
		builder.AddComponentParameter(51, "Label", Localizer["EventSubscriptions_ObservableEntity"].Value);
		builder.AddComponentParameter(52, "InputId", "Data.ObservableEntityId");
		builder.AddComponentParameter(53, "IsRequired", true);
		// An error shows only once validation is requested and the id is null or empty; the entity
		// type field has no such check.
		builder.AddComponentParameter(54, "HasError", ShowValidation && string.IsNullOrEmpty(Data.ObservableEntityId));
		builder.AddAttribute(55, "ChildContent", (RenderFragment)(content =>
		{
			if (IsDisabled)
			{
				content.OpenElement(56, "span");
				content.AddAttribute(57, "class", "form-field__value");
				content.AddContent(58, GetSelectedText(ObservableEntityList));
				content.CloseElement();
				// Returning skips the select, leaving sequence numbers from 59 unused in read-only
				// mode.
				return;
			}
			content.OpenComponent<HtmxSelect<SelectListItem>>(59);
			content.AddComponentParameter(60, "Id", "Data.ObservableEntityId");
			content.AddComponentParameter(61, "Name", "Data.ObservableEntityId");
			content.AddComponentParameter(62, "Items", ObservableEntityList);
			content.CloseComponent();
		}));
		builder.CloseComponent();

		builder.AddMarkupContent(63, "\r\n\r\n\t\t");

		// Observable entity status
		builder.OpenComponent<FormField>(64);
		builder.AddComponentParameter(65, "Label", Localizer["EventSubscriptions_ObservableEntityStatus"].Value);
		builder.AddComponentParameter(66, "InputId", "Data.ObservableEntityStatus");
		builder.AddComponentParameter(67, "IsRequired", true);
		// Status is nullable, and having no value counts as missing.
		builder.AddComponentParameter(68, "HasError", ShowValidation && !Data.ObservableEntityStatus.HasValue);
		builder.AddAttribute(69, "ChildContent", (RenderFragment)(content =>
		{
			if (IsDisabled)
			{
				content.OpenElement(70, "span");
				content.AddAttribute(71, "class", "form-field__value");
				content.AddContent(72, GetSelectedText(ObservableEntityStatusList));
				content.CloseElement();
				return;
			}
			content.OpenComponent<HtmxSelect<SelectListItem>>(73);
			content.AddComponentParameter(74, "Id", "Data.ObservableEntityStatus");
			content.AddComponentParameter(75, "Name", "Data.ObservableEntityStatus");
			content.AddComponentParameter(76, "Items", ObservableEntityStatusList);
			content.CloseComponent();
		}));
		builder.CloseComponent();

		// Closes the fieldset opened at the start of BuildFieldset.
		builder.CloseElement();
	}
}
