/*
 * Renders the observable-entity step of an event-subscription form inside a FormSection: a radio
 * choice of entity type, then selects for the entity and its status. Changing the type posts
 * through htmx to an update endpoint, and the response replaces the whole fieldset, which is found
 * by its fixed id. When a Wizard is given, the rest of Data is written out as hidden fields so
 * those values go along with the fieldset's inputs. With IsDisabled, each field shows the selected
 * item's text instead of an input. ShowValidation marks the entity and status fields when they are
 * empty.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Primitives;
using Master.ViewModels.Utils;
using EVVIVIO.Master.EventHandling.Contracts.Models;
using Master.ViewModels.WorkDefinitions;
using Master.Pages.Common.Elements;
using Master.Pages.Common.Wizard.Models;
using Master.Pages.WorkDefinitions.Components;
using Microsoft.AspNetCore.Mvc.ViewFeatures;

namespace Master.Pages.EventSubscriptions;

public class ObservableEntityConfigurationFieldset : OobSwappableComponent
{
	[Inject]
	private IStringLocalizer<Shared.SharedResource> Localizer { get; set; }

	/// <summary>
	/// Read on every render, including inside the validation checks, so it must be set before
	/// rendering; EditorRequired only warns at compile time.
	/// </summary>
	[Parameter]
	[EditorRequired]
	public EventSubscriptionApiModel Data { get; set; }

	[Parameter]
	public WizardModel Wizard { get; set; }

	[Parameter]
	[EditorRequired]
	public List<SelectListItem> EntityTypeList { get; set; } = [];

	[Parameter]
	[EditorRequired]
	public List<SelectListItem> ObservableEntityList { get; set; } = [];

	[Parameter]
	[EditorRequired]
	public List<SelectListItem> ObservableEntityStatusList { get; set; } = [];

	[Parameter]
	public List<SelectListItem> AccessGroupsList { get; set; } = [];

	[Parameter]
	public List<SelectListItem> HandlerTypeList { get; set; } = [];

	[Parameter]
	public List<AccessGroupSelectListItem> RpaParameterSelectList { get; set; } = [];

	[Parameter]
	public bool IsDisabled { get; set; } = false;

	[Parameter]
	public bool ShowValidation { get; set; } = false;

	[Parameter]
	public List<SelectListItem> TargetEntityList { get; set; } = [];

	[Parameter]
	public List<WorkDefinitionParamViewModel> TargetEntityParams { get; set; } = [];

	/// <summary>
	/// Returns the text of the first item marked Selected, or "-" when no item is selected or that
	/// text is null. For [A, B selected, C selected] it returns "B".
	/// </summary>
	private static string GetSelectedText<T>(List<T> items) where T : SelectListItem
		=> items.FirstOrDefault(i => i.Selected)?.Text ?? "-";

    [Inject]
    private IFileVersionProvider FileVersionProvider { get; set; }

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenComponent<FormSection>(0);
		// The method group becomes the section's child content, so the fieldset is drawn inside
		// FormSection.
		builder.AddComponentParameter(1, "ChildContent", (RenderFragment)RenderFieldset);
		builder.CloseComponent();
	}

	private void RenderFieldset(RenderTreeBuilder builder)
	{
		builder.OpenElement(2, "fieldset");
		// This id is the htmx swap target further down; the two strings must match or the swap
		// finds no target.
		builder.AddAttribute(3, "id", "ObservableEntityConfigurationFieldsetId");

		// Hidden fields are written only in wizard mode, and their names use the same Data.*
		// prefix as the visible inputs.
		if (Wizard != null)
		{
			builder.OpenElement(4, "input");
			builder.AddAttribute(5, "type", "hidden");
			builder.AddAttribute(6, "name", "Data.Name");
			builder.AddAttribute(7, "value", Data.Name);
			builder.CloseElement();

			builder.OpenElement(8, "input");
			builder.AddAttribute(9, "type", "hidden");
			builder.AddAttribute(10, "name", "Data.Description");
			builder.AddAttribute(11, "value", Data.Description);
			builder.CloseElement();

			builder.OpenElement(12, "input");
			builder.AddAttribute(13, "type", "hidden");
			builder.AddAttribute(14, "name", "Data.AccessGroupId");
			builder.AddAttribute(15, "value", (object)Data.AccessGroupId);
			builder.CloseElement();

			builder.OpenElement(16, "input");
			builder.AddAttribute(17, "type", "hidden");
			builder.AddAttribute(18, "name", "Data.IsActive");
			// Passing the bool directly would pick the bool overload, which omits the attribute
			// when false. The explicit strings make the field post a value in both states.
			builder.AddAttribute(19, "value", Data.IsActive ? "True" : "False");
			builder.CloseElement();

			builder.OpenElement(20, "input");
			builder.AddAttribute(21, "type", "hidden");
			builder.AddAttribute(22, "name", "Data.HandlerType");
			builder.AddAttribute(23, "value", (object)Data.HandlerType);
			builder.CloseElement();

			builder.OpenElement(24, "input");
			builder.AddAttribute(25, "type", "hidden");
			builder.AddAttribute(26, "name", "Data.ActionEntityId");
			builder.AddAttribute(27, "value", Data.ActionEntityId);
			builder.CloseElement();
		}

		builder.OpenComponent<FormField>(28);
		builder.AddComponentParameter(29, "Label", Localizer["EventSubscriptions_ObservableEntityType"].Value);
		builder.AddComponentParameter(30, "InputId", "Data.ObservableEntityType");
		builder.AddComponentParameter(31, "IsRequired", true);
		builder.AddComponentParameter(32, "ChildContent", (RenderFragment)(content =>
		{
			// Change events from the radio inputs bubble up to this div, which then posts and
			// swaps the fieldset with outerHTML. In disabled mode the div holds only a span, so
			// nothing fires.
			content.OpenElement(33, "div");
			content.AddAttribute(34, "hx-trigger", "change");
			content.AddAttribute(35, "hx-post", "/EventSubscriptions/UpdateObservableEntity");
			content.AddAttribute(36, "hx-target", "#ObservableEntityConfigurationFieldsetId");
			content.AddAttribute(37, "hx-swap", "outerHTML");
			if (IsDisabled)
			{
				content.OpenElement(38, "span");
				content.AddAttribute(39, "class", "form-field__value");
				// Unlike the two fields below, this read-only text goes through the localizer, so
				// item texts act as resource keys; "-" is looked up too when nothing is selected.
				content.AddContent(40, Localizer[GetSelectedText(EntityTypeList)].Value);
				content.CloseElement();
			}
			else
			{
				content.OpenComponent<HtmxRadio<SelectListItem>>(41);
				content.AddComponentParameter(42, "SelectName", "Data.ObservableEntityType");
				content.AddComponentParameter(43, "Items", EntityTypeList);
				content.CloseComponent();
			}
			content.CloseElement();
		}));
		builder.CloseComponent();

		builder.OpenComponent<FormField>(44);
		builder.AddComponentParameter(45, "Label", Localizer["EventSubscriptions_ObservableEntity"].Value);
		builder.AddComponentParameter(46, "InputId", "Data.ObservableEntityId");
		builder.AddComponentParameter(47, "IsRequired", true);
		// Flagged only after validation is requested and the id is null or empty, so the field
		// renders unmarked on first display.
		builder.AddComponentParameter(48, "HasError", ShowValidation && string.IsNullOrEmpty(Data.ObservableEntityId));
		builder.AddComponentParameter(49, "ChildContent", (RenderFragment)(content =>
		{
			if (IsDisabled)
			{
				content.OpenElement(50, "span");
				content.AddAttribute(51, "class", "form-field__value");
				content.AddContent(52, GetSelectedText(ObservableEntityList));
				content.CloseElement();
				// Returning here skips the select, so a read-only view posts no entity field.
				return;
			}
			content.OpenComponent<HtmxSelect<SelectListItem>>(53);
			content.AddComponentParameter(54, "SelectId", "Data.ObservableEntityId");
			content.AddComponentParameter(55, "SelectName", "Data.ObservableEntityId");
			content.AddComponentParameter(56, "Items", ObservableEntityList);
			content.CloseComponent();
		}));
		builder.CloseComponent();

		builder.OpenComponent<FormField>(57);
		builder.AddComponentParameter(58, "Label", Localizer["EventSubscriptions_ObservableEntityStatus"].Value);
		builder.AddComponentParameter(59, "InputId", "Data.ObservableEntityStatus");
		builder.AddComponentParameter(60, "IsRequired", true);
		// Status is nullable and counts as missing only when it has no value, so any set value
		// passes, even its type's default.
		builder.AddComponentParameter(61, "HasError", ShowValidation && !Data.ObservableEntityStatus.HasValue);
		builder.AddComponentParameter(62, "ChildContent", (RenderFragment)(content =>
		{
			if (IsDisabled)
			{
				content.OpenElement(63, "span");
				content.AddAttribute(64, "class", "form-field__value");
				content.AddContent(65, GetSelectedText(ObservableEntityStatusList));
				content.CloseElement();
				return;
			}
			content.OpenComponent<HtmxSelect<SelectListItem>>(66);
			content.AddComponentParameter(67, "SelectId", "Data.ObservableEntityStatus");
			content.AddComponentParameter(68, "SelectName", "Data.ObservableEntityStatus");
			content.AddComponentParameter(69, "Items", ObservableEntityStatusList);
			content.CloseComponent();
		}));
		builder.CloseComponent();

		builder.CloseElement();
	}
}
