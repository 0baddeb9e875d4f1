/*
 * Renders the part of an event subscription form where the handler type, the action entity and
 * that entity's parameters are chosen, using a hand-built render tree. BuildRenderTree wraps
 * everything in a FormSection whose child content is RenderFieldset, which hands each field's
 * input to its own fragment method. The handler type and action entity inputs sit in divs that
 * carry htmx attributes. A change posts the enclosing form to an EventSubscriptions endpoint and
 * swaps the whole fieldset, found by its id, with the returned markup. With IsDisabled, each input
 * becomes a read-only span and the parameters table becomes its read-only variant.
 */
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

public class EventHandlerConfigurationFieldset : OobSwappableComponent
{
	/// <summary>
	/// Form name passed to both parameter tables in RenderParameters, so the editable and read-only
	/// variants use the same value.
	/// </summary>
	public const string FormName = "Data.ActionParameters";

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

	[Parameter, EditorRequired] public List<SelectListItem> HandlerTypeList { get; set; } = [];
	[Parameter, EditorRequired] public List<SelectListItem> TargetEntityList { get; set; } = [];
	[Parameter, EditorRequired] public List<AccessGroupSelectListItem> RpaParameterSelectList { get; set; } = [];
	[Parameter, EditorRequired] public List<WorkDefinitionParamViewModel> TargetEntityParams { get; set; } = [];
	[Parameter] public List<SelectListItem> EntityTypeList { get; set; } = [];
	[Parameter] public List<SelectListItem> ObservableEntityList { get; set; } = [];
	[Parameter] public List<SelectListItem> ObservableEntityStatusList { get; set; } = [];
	[Parameter] public List<SelectListItem> AccessGroupsList { get; set; } = [];

	#endregion

	#region Inject

	[Inject] private IStringLocalizer<SharedResource> Localizer { get; set; } = default!;
	[Inject] private IFileVersionProvider FileVersionProvider { get; set; } = default!;

	#endregion

	#region Render Logic

	/// <summary>
	/// Returns the Text of the first item marked Selected, or "-" when the list is empty or nothing
	/// is selected; for items A (unselected) and B (selected) it gives B's text. Used in this class
	/// only by the read-only spans.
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
		// This id is the hx-target of both htmx divs below, so the outerHTML swap replaces this
		// element; renaming it breaks both updates.
		builder.AddAttribute(3, "id", "EventHandlerConfigurationFieldsetId");
		// Spreads the inherited SwapModeAttributes onto the fieldset element.
		builder.AddMultipleAttributes(4, SwapModeAttributes);

		// Inside a wizard, the fields this fieldset doesn't edit are written back as hidden
		// inputs, so the form post from this step, including the htmx ones, still carries their
		// current values.
		if (Wizard != null)
		{
			builder.OpenElement(5, "input");
			builder.AddAttribute(6, "type", "hidden");
			builder.AddAttribute(7, "name", "Data.Name");
			builder.AddAttribute(8, "value", Data.Name);
			builder.CloseElement();
			builder.AddMarkupContent(9, "\r\n\t\t\t");

			builder.OpenElement(10, "input");
			builder.AddAttribute(11, "type", "hidden");
			builder.AddAttribute(12, "name", "Data.Description");
			builder.AddAttribute(13, "value", Data.Description);
			builder.CloseElement();
			builder.AddMarkupContent(14, "\r\n\t\t\t");

			builder.OpenElement(15, "input");
			builder.AddAttribute(16, "type", "hidden");
			builder.AddAttribute(17, "name", "Data.AccessGroupId");
			// The cast selects the object overload of AddAttribute, under which a null value
			// leaves the value attribute out.
			builder.AddAttribute(18, "value", (object?)Data.AccessGroupId);
			builder.CloseElement();
			builder.AddMarkupContent(19, "\r\n\t\t\t");

			builder.OpenElement(20, "input");
			builder.AddAttribute(21, "type", "hidden");
			builder.AddAttribute(22, "name", "Data.ObservableEntityType");
			builder.AddAttribute(23, "value", (object?)Data.ObservableEntityType);
			builder.CloseElement();
			builder.AddMarkupContent(24, "\r\n\t\t\t");

			builder.OpenElement(25, "input");
			builder.AddAttribute(26, "type", "hidden");
			builder.AddAttribute(27, "name", "Data.ObservableEntityId");
			builder.AddAttribute(28, "value", Data.ObservableEntityId);
			builder.CloseElement();
			builder.AddMarkupContent(29, "\r\n\t\t\t");

			builder.OpenElement(30, "input");
			builder.AddAttribute(31, "type", "hidden");
			builder.AddAttribute(32, "name", "Data.ObservableEntityStatus");
			builder.AddAttribute(33, "value", (object?)Data.ObservableEntityStatus);
			builder.CloseElement();
			builder.AddMarkupContent(34, "\r\n\t\t\t");

			builder.OpenElement(35, "input");
			builder.AddAttribute(36, "type", "hidden");
			builder.AddAttribute(37, "name", "Data.IsActive");
			// Written as the literal strings True/False rather than as a bool, because Blazor
			// drops a bool attribute whose value is false.
			builder.AddAttribute(38, "value", Data.IsActive ? "True" : "False");
			builder.CloseElement();
		}

		builder.OpenComponent<FormField>(39);
		builder.AddComponentParameter(40, "Label", Localizer["EventSubscriptions_EventHandlerType"].Value);
		builder.AddComponentParameter(41, "InputId", "Data.HandlerType");
		builder.AddComponentParameter(42, "IsRequired", true);
		builder.AddAttribute(43, "ChildContent", (RenderFragment)RenderHandlerTypeInput);
		builder.CloseComponent();
		builder.AddMarkupContent(55, "\r\n\r\n\t\t");

		builder.OpenComponent<FormField>(56);
		builder.AddComponentParameter(57, "Label", Localizer["EventSubscriptions_ActionEntity"].Value);
		builder.AddComponentParameter(58, "InputId", "Data.ActionEntityId");
		builder.AddComponentParameter(59, "IsRequired", true);
		// The action entity is flagged as an error when validation display is on and no entity id
		// is set; for example ShowValidation true with ActionEntityId "" gives HasError true.
		builder.AddComponentParameter(60, "HasError", ShowValidation && string.IsNullOrEmpty(Data.ActionEntityId));
		builder.AddAttribute(61, "ChildContent", (RenderFragment)RenderActionEntityInput);
		builder.CloseComponent();
		builder.AddMarkupContent(74, "\r\n\r\n\t\t");

		builder.OpenComponent<FormSection>(75);
		builder.AddAttribute(76, "ChildContent", (RenderFragment)RenderParameters);
		builder.CloseComponent();

		builder.CloseElement();
	}

	private void RenderHandlerTypeInput(RenderTreeBuilder builder)
	{
		builder.OpenElement(44, "div");
		builder.AddAttribute(45, "hx-trigger", "change");
		// On change, htmx posts the enclosing form to this endpoint and replaces the whole
		// fieldset, selected by the id above, with the response.
		builder.AddAttribute(46, "hx-post", "/EventSubscriptions/UpdateEventHandlerType");
		builder.AddAttribute(47, "hx-target", "#EventHandlerConfigurationFieldsetId");
		builder.AddAttribute(48, "hx-swap", "outerHTML");
		if (IsDisabled)
		{
			builder.OpenElement(49, "span");
			builder.AddAttribute(50, "class", "form-field__value");
			// The selected text is used as a localization key; IStringLocalizer returns the key
			// itself when no resource matches, so "-" or an unknown text shows as is.
			builder.AddContent(51, Localizer[GetSelectedText(HandlerTypeList)].Value);
			builder.CloseElement();
		}
		else
		{
			builder.OpenComponent<HtmxRadio<SelectListItem>>(52);
			builder.AddComponentParameter(53, "SelectName", "Data.HandlerType");
			builder.AddComponentParameter(54, "Items", HandlerTypeList);
			builder.CloseComponent();
		}
		builder.CloseElement();
	}

	private void RenderActionEntityInput(RenderTreeBuilder builder)
	{
		builder.OpenElement(62, "div");
		builder.AddAttribute(63, "hx-trigger", "change");
		builder.AddAttribute(64, "hx-target", "#EventHandlerConfigurationFieldsetId");
		builder.AddAttribute(65, "hx-swap", "outerHTML");
		builder.AddAttribute(66, "hx-post", "/EventSubscriptions/UpdateActionEntity");
		if (IsDisabled)
		{
			builder.OpenElement(67, "span");
			builder.AddAttribute(68, "class", "form-field__value");
			// Unlike the handler type, the entity name is shown as stored, without localization.
			builder.AddContent(69, GetSelectedText(TargetEntityList));
			builder.CloseElement();
		}
		else
		{
			builder.OpenComponent<HtmxSelect<SelectListItem>>(70);
			builder.AddComponentParameter(71, "SelectName", "Data.ActionEntityId");
			builder.AddComponentParameter(72, "SelectId", "Data.ActionEntityId");
			builder.AddComponentParameter(73, "Items", TargetEntityList);
			builder.CloseComponent();
		}
		builder.CloseElement();
	}

	private void RenderParameters(RenderTreeBuilder builder)
	{
		// In the read-only view, project parameter loading and RPA parameters are always off,
		// whatever the handler type.
		if (IsDisabled)
		{
			builder.OpenComponent<ParametersTableReadOnly>(77);
			builder.AddComponentParameter(78, "RpaParameterSelectList", RpaParameterSelectList);
			builder.AddComponentParameter(79, "ParamsList", TargetEntityParams);
			builder.AddComponentParameter(80, "ControllerName", "EventSubscriptions");
			builder.AddComponentParameter(81, "ParametersFormName", FormName);
			builder.AddComponentParameter(82, "AllowProjectParametersLoading", false);
			builder.AddComponentParameter(83, "AllowRpaParameters", false);
			builder.CloseComponent();
			return;
		}

		// Project parameter loading and RPA parameters are enabled only for work-definition
		// handlers; any other handler type gets the editable table without them.
		bool isWorkDefinitionHandler = Data.HandlerType == EventHandlerActionTypes.WorkDefinition;

		builder.OpenComponent<ParametersTable>(84);
		builder.AddComponentParameter(85, "RpaParameterSelectList", RpaParameterSelectList);
		builder.AddComponentParameter(86, "ParamsList", TargetEntityParams);
		builder.AddComponentParameter(87, "ControllerName", "EventSubscriptions");
		builder.AddComponentParameter(88, "ParametersFormName", FormName);
		builder.AddComponentParameter(89, "AllowProjectParametersLoading", isWorkDefinitionHandler);
		builder.AddComponentParameter(90, "AllowRpaParameters", isWorkDefinitionHandler);
		builder.CloseComponent();
	}

	#endregion
}
