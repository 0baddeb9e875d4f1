/*
 * Renders the general part of an event subscription form: name, description, access group and
 * active status. Each of these is wrapped in a FormField whose input comes from its own fragment
 * method. BuildRenderTree opens a FormSection, and RenderFieldset lays out the fields inside it.
 * With IsDisabled, every fragment writes a read-only span instead of an input and returns early.
 * Inside a wizard, the handler and observed-entity values edited elsewhere are kept as hidden
 * inputs, some of them with ids that the access group selector's change script clears.
 */
using Master.Pages.Common.Elements;
using Master.Pages.Common.Wizard.Models;
using Master.Pages.WorkDefinitions.Components;
using Master.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.Extensions.Localization;
using EVVIVIO.Master.EventHandling.Contracts.Models;

namespace Master.Pages.EventSubscriptions;

public class EventSubscriptionConfigurationFieldset : OobSwappableComponent
{
	#region Parameters

	[Parameter, EditorRequired]
	public EventSubscriptionApiModel Data { get; set; } = default!;
	[Parameter]
	public WizardModel? Wizard { get; set; }
	[Parameter]
	public bool IsDisabled { get; set; } = false;

	/// <summary>
	/// Indica si se muestran los errores de validación en los campos requeridos.
	/// </summary>
	[Parameter]
	public bool ShowValidation { get; set; } = false;

	#endregion

	#region parameters lists

	/// <summary>
	/// Source for the access group select and for its read-only text, which reads whichever item is
	/// marked Selected.
	/// </summary>
	[Parameter, EditorRequired] public List<SelectListItem> AccessGroupsList { get; set; } = [];

	#endregion

	#region Inject

	[Inject] private IStringLocalizer<SharedResource> Localizer { get; set; } = default!;
	[Inject] private IFileVersionProvider FileVersionProvider { get; set; } = default!;

	#endregion

	#region Render Logic

	/// <summary>
	/// Returns the first selected item's Text, or "-" when the list is empty or has no selected
	/// item; used for the read-only access group.
	/// </summary>
	private static string GetSelectedText<T>(List<T> items) where T : SelectListItem =>
		items.FirstOrDefault(i => i.Selected)?.Text ?? "-";

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenComponent<FormSection>(0);
		builder.AddAttribute(1, "ChildContent", (RenderFragment)RenderFieldset);
		builder.CloseComponent();
	}

	private void RenderFieldset(RenderTreeBuilder builder)
	{
		builder.OpenElement(2, "fieldset");
		builder.AddAttribute(3, "id", "EventSubscriptionConfigurationFieldsetId");

		// Hidden inputs carry the values chosen in the other fieldset, so a post from this one
		// keeps them.
		if (Wizard != null)
		{
			builder.OpenElement(4, "input");
			builder.AddAttribute(5, "type", "hidden");
			builder.AddAttribute(6, "name", "Data.ObservableEntityType");
			builder.AddAttribute(7, "value", (object?)Data.ObservableEntityType);
			builder.CloseElement();
			builder.AddMarkupContent(8, "\r\n\t\t\t");

			builder.OpenElement(9, "input");
			builder.AddAttribute(10, "type", "hidden");
			builder.AddAttribute(11, "name", "Data.ObservableEntityId");
			// The ids on these hidden inputs are what the jQuery selectors in
			// RenderAccessGroupInput target; without them, the reset on access group change finds
			// nothing.
			builder.AddAttribute(11, "id", "Data.ObservableEntityId");
			builder.AddAttribute(12, "value", Data.ObservableEntityId);
			builder.CloseElement();
			builder.AddMarkupContent(13, "\r\n\t\t\t");

			builder.OpenElement(14, "input");
			builder.AddAttribute(15, "type", "hidden");
			builder.AddAttribute(16, "name", "Data.ObservableEntityStatus");
			builder.AddAttribute(16, "id", "Data.ObservableEntityStatus");
			builder.AddAttribute(17, "value", (object?)Data.ObservableEntityStatus);
			builder.CloseElement();
			builder.AddMarkupContent(18, "\r\n\t\t\t");

			builder.OpenElement(19, "input");
			builder.AddAttribute(20, "type", "hidden");
			builder.AddAttribute(21, "name", "Data.HandlerType");
			builder.AddAttribute(22, "value", (object?)Data.HandlerType);
			builder.CloseElement();
			builder.AddMarkupContent(23, "\r\n\t\t\t");

			builder.OpenElement(24, "input");
			builder.AddAttribute(25, "type", "hidden");
			builder.AddAttribute(26, "name", "Data.ActionEntityId");
			builder.AddAttribute(26, "id", "Data.ActionEntityId");
			builder.AddAttribute(27, "value", Data.ActionEntityId);
			builder.CloseElement();
		}

		builder.OpenComponent<FormField>(28);
		builder.AddComponentParameter(29, "Label", Localizer["Name"].Value);
		builder.AddComponentParameter(30, "InputId", "Data.Name");
		builder.AddComponentParameter(31, "IsRequired", true);
		// Name is flagged when validation display is on and the name is null or empty;
		// Description, access group and status carry no error state.
		builder.AddComponentParameter(32, "HasError", ShowValidation && string.IsNullOrEmpty(Data.Name));
		builder.AddAttribute(33, "ChildContent", (RenderFragment)RenderNameInput);
		builder.CloseComponent();
		builder.AddMarkupContent(41, "\r\n\t\t");

		builder.OpenComponent<FormField>(42);
		builder.AddComponentParameter(43, "Label", Localizer["Description"].Value);
		builder.AddComponentParameter(44, "InputId", "Data.Description");
		builder.AddAttribute(45, "ChildContent", (RenderFragment)RenderDescriptionInput);
		builder.CloseComponent();
		builder.AddMarkupContent(54, "\r\n\t\t");

		builder.OpenComponent<FormField>(55);
		builder.AddComponentParameter(56, "Label", Localizer["AccessGroup"].Value);
		builder.AddComponentParameter(57, "InputId", "Data.AccessGroupId");
		builder.AddAttribute(58, "ChildContent", (RenderFragment)RenderAccessGroupInput);
		builder.CloseComponent();
		builder.AddMarkupContent(68, "\r\n\t\t");

		builder.OpenComponent<FormField>(69);
		builder.AddComponentParameter(70, "Label", Localizer["EventSubscriptions_SubscriptionStatus"].Value);
		builder.AddComponentParameter(71, "InputId", "Data.IsActive");
		builder.AddAttribute(72, "ChildContent", (RenderFragment)RenderStatusInput);
		builder.CloseComponent();

		builder.CloseElement();
	}

	private void RenderNameInput(RenderTreeBuilder builder)
	{
		if (IsDisabled)
		{
			builder.OpenElement(34, "span");
			builder.AddAttribute(35, "class", "form-field__value");
			builder.AddContent(36, Data.Name);
			builder.CloseElement();
			return;
		}

		builder.OpenComponent<TextInput>(37);
		builder.AddComponentParameter(38, "name", "Data.Name");
		builder.AddComponentParameter(39, "id", "Name");
		builder.AddComponentParameter(40, "value", Data.Name);
		builder.CloseComponent();
	}

	private void RenderDescriptionInput(RenderTreeBuilder builder)
	{
		if (IsDisabled)
		{
			builder.OpenElement(46, "span");
			builder.AddAttribute(47, "class", "form-field__value");
			builder.AddContent(48, Data.Description);
			builder.CloseElement();
			return;
		}

		builder.OpenComponent<TextInput>(49);
		builder.AddComponentParameter(50, "name", "Data.Description");
		builder.AddComponentParameter(51, "id", "Description");
		builder.AddComponentParameter(52, "value", Data.Description);
		builder.AddComponentParameter(53, "Multiline", true);
		builder.CloseComponent();
	}

	private void RenderAccessGroupInput(RenderTreeBuilder builder)
	{
		if (IsDisabled)
		{
			builder.OpenElement(59, "span");
			builder.AddAttribute(60, "class", "form-field__value");
			builder.AddContent(61, GetSelectedText(AccessGroupsList));
			builder.CloseElement();
			return;
		}

		builder.OpenElement(62, "div");
		// On change, this script resets the observed entity, its status and the action entity
		// hidden inputs and empties the element with id wdParametersList, so values picked under
		// the previous access group are not posted with the new one. The C# "\\\\." becomes \\. in
		// the attribute and \. once the JavaScript string is parsed, which jQuery reads as a
		// literal dot in the id.
		builder.AddAttribute(63, "hx-on:change", "$('#Data\\\\.ObservableEntityId').val(null);$('#Data\\\\.ObservableEntityStatus').val(null);$('#Data\\\\.ActionEntityId').val(null);$('#wdParametersList').empty();");
		builder.OpenComponent<HtmxSelect<SelectListItem>>(64);
		builder.AddComponentParameter(65, "SelectName", "Data.AccessGroupId");
		builder.AddComponentParameter(66, "SelectId", "Data.AccessGroupId");
		builder.AddComponentParameter(67, "Items", AccessGroupsList);
		builder.CloseComponent();
		builder.CloseElement();
	}

	private void RenderStatusInput(RenderTreeBuilder builder)
	{
		if (IsDisabled)
		{
			builder.OpenElement(73, "span");
			builder.AddAttribute(74, "class", "form-field__value");
			// The read-only status is the localized Active or Inactive label chosen from IsActive.
			builder.AddContent(75, (Data.IsActive
				? Localizer["EventSubscriptions_Active"]
				: Localizer["EventSubscriptions_Inactive"]).Value);
			builder.CloseElement();
			return;
		}

		builder.OpenElement(76, "div");
		builder.OpenElement(77, "input");
		builder.AddAttribute(78, "type", "checkbox");
		builder.AddAttribute(79, "name", "Data.IsActive");
		builder.AddAttribute(80, "value", "true");
		// Blazor writes the checked attribute only when IsActive is true; a false bool drops it.
		builder.AddAttribute(81, "checked", Data.IsActive);
		builder.CloseElement();
		// The hidden fallback posts "false" when the box is unchecked; when it is checked, both
		// values are sent and the checkbox's "true", coming first, is the one ASP.NET Core MVC
		// binds to the bool.
		builder.AddMarkupContent(82, "\r\n\t\t\t\t\t<input type=\"hidden\" name=\"Data.IsActive\" value=\"false\">\r\n\t\t\t\t\t");
		builder.OpenElement(83, "span");
		builder.AddContent(84, Localizer["EventSubscriptions_Active"].Value);
		builder.CloseElement();
		builder.CloseElement();
	}

	#endregion
}
