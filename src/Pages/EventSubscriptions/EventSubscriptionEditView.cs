/*
 * Renders the edit form for an event subscription as three titled sections, each followed by a
 * fieldset component: basic configuration, event selection and target action. All three fieldsets
 * receive the same Data and Wizard instances, plus IsDisabled and a ShowValidation flag. The
 * selection and action fieldsets also share most of the same select lists. The component holds no
 * logic of its own beyond forwarding parameters from its parent. A non-empty ValidationError both
 * shows an alert banner above the sections and switches every fieldset into validation display.
 */
using System.Collections.Generic;
using Master.Pages.Common.Wizard.Models;
using Master.Pages.EventSubscriptions;
using Master.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Mvc.Rendering;
using Master.ViewModels.Utils;
using Master.ViewModels.WorkDefinitions;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.AspNetCore.Mvc.Localization;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.Extensions.Localization;
using EVVIVIO.Master.EventHandling.Contracts.Models;

namespace Master.Pages.EventSubscriptions;

public class EventSubscriptionEditView : ComponentBase
{
	/// <summary>
	/// Each builder call carries a sequence number that Blazor's diffing uses to match frames
	/// between renders, so the numbers must stay fixed and tied to their place in the code. Gaps
	/// are fine, but reusing or reordering them can make the diff match the wrong frames.
	/// </summary>
	protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
	{
		__builder.OpenElement(0, "div");
		__builder.AddAttribute(1, "class", "event-subscription-form");
		// The banner appears only for a non-null, non-empty message; an empty string hides it
		// exactly like null.
		if (!string.IsNullOrEmpty(ValidationError))
		{
			__builder.OpenElement(3, "div");
			__builder.AddAttribute(4, "class", "model-validation-error alert alert-danger");
			__builder.AddAttribute(5, "role", "alert");
			// Markup content is inserted as raw HTML, while the message on the next line goes
			// through AddContent, which renders it as encoded text.
			__builder.AddMarkupContent(7, "<i class=\"bi bi-exclamation-triangle-fill me-2\"></i>\r\n\t\t\t");
			__builder.AddContent(8, ValidationError);
			__builder.CloseElement();
		}
		__builder.OpenElement(9, "div");
		__builder.AddAttribute(10, "class", "event-subscription-section");
		// Section header: nested divs holding a localized title span and a decorator div. The same
		// structure repeats before each fieldset, differing only in the resource key.
		__builder.OpenElement(12, "div");
		__builder.OpenElement(14, "div");
		__builder.AddAttribute(15, "class", "separator-step-item");
		__builder.OpenElement(17, "div");
		__builder.AddAttribute(18, "class", "separator-step-info");
		__builder.OpenElement(20, "span");
		__builder.AddAttribute(21, "class", "separator-step-title");
		__builder.AddContent(23, Localizer["EventSubscriptions_EventBasicInfo"].Value);
		__builder.CloseElement();
		__builder.CloseElement();
		__builder.AddMarkupContent(24, "\r\n\t\t\t\t<div class=\"separator-step-decorator\"></div>");
		__builder.CloseElement();
		__builder.CloseElement();
		__builder.AddMarkupContent(25, "\r\n\r\n\t\t");
		__builder.OpenComponent<EventSubscriptionConfigurationFieldset>(26);
		__builder.AddComponentParameter(27, "AccessGroupsList", AccessGroupsList);
		__builder.AddComponentParameter(28, "Data", Data);
		__builder.AddComponentParameter(29, "Wizard", Wizard);
		__builder.AddComponentParameter(30, "IsDisabled", IsDisabled);
		// Uses the same test as the banner, so fieldsets show validation exactly when the alert is
		// visible. For example, "" gives false and any text gives true.
		__builder.AddComponentParameter(31, "ShowValidation", !string.IsNullOrEmpty(ValidationError));
		__builder.CloseComponent();
		__builder.AddMarkupContent(32, "\r\n\r\n\t\t<br />\r\n\t\t");
		__builder.OpenElement(33, "div");
		__builder.OpenElement(35, "div");
		__builder.AddAttribute(36, "class", "separator-step-item");
		__builder.OpenElement(38, "div");
		__builder.AddAttribute(39, "class", "separator-step-info");
		__builder.OpenElement(41, "span");
		__builder.AddAttribute(42, "class", "separator-step-title");
		__builder.AddContent(44, Localizer["EventSubscriptions_EventSelection"].Value);
		__builder.CloseElement();
		__builder.CloseElement();
		__builder.AddMarkupContent(45, "\r\n\t\t\t\t<div class=\"separator-step-decorator\"></div>");
		__builder.CloseElement();
		__builder.CloseElement();
		__builder.AddMarkupContent(46, "\r\n\r\n\t\t");
		// Besides the entity lists, this fieldset also receives the handler, target and parameter
		// lists. A new list parameter may therefore need forwarding here as well as to the action
		// fieldset.
		__builder.OpenComponent<ObservableEntityConfigurationFieldset>(47);
		__builder.AddComponentParameter(48, "EntityTypeList", EntityTypeList);
		__builder.AddComponentParameter(49, "ObservableEntityList", ObservableEntityList);
		__builder.AddComponentParameter(50, "ObservableEntityStatusList", ObservableEntityStatusList);
		__builder.AddComponentParameter(51, "Data", Data);
		__builder.AddComponentParameter(52, "AccessGroupsList", AccessGroupsList);
		__builder.AddComponentParameter(53, "HandlerTypeList", HandlerTypeList);
		__builder.AddComponentParameter(54, "RpaParameterSelectList", RpaParameterSelectList);
		__builder.AddComponentParameter(55, "TargetEntityList", TargetEntityList);
		__builder.AddComponentParameter(56, "TargetEntityParams", TargetEntityParams);
		__builder.AddComponentParameter(57, "Wizard", Wizard);
		__builder.AddComponentParameter(58, "IsDisabled", IsDisabled);
		__builder.AddComponentParameter(59, "ShowValidation", !string.IsNullOrEmpty(ValidationError));
		__builder.CloseComponent();
		__builder.AddMarkupContent(60, "\r\n\t\t<br />\r\n\t\t");
		__builder.OpenElement(61, "div");
		__builder.OpenElement(63, "div");
		__builder.AddAttribute(64, "class", "separator-step-item");
		__builder.OpenElement(66, "div");
		__builder.AddAttribute(67, "class", "separator-step-info");
		__builder.OpenElement(69, "span");
		__builder.AddAttribute(70, "class", "separator-step-title");
		__builder.AddContent(72, Localizer["EventSubscriptions_EventTargetAction"].Value);
		__builder.CloseElement();
		__builder.CloseElement();
		__builder.AddMarkupContent(73, "\r\n\t\t\t\t<div class=\"separator-step-decorator\"></div>");
		__builder.CloseElement();
		__builder.CloseElement();
		__builder.AddMarkupContent(74, "\r\n\r\n\t\t");
		// Receives nearly the same parameter set as the selection fieldset, with EntityTypeList
		// left out.
		__builder.OpenComponent<EventHandlerConfigurationFieldset>(75);
		__builder.AddComponentParameter(76, "HandlerTypeList", HandlerTypeList);
		__builder.AddComponentParameter(77, "TargetEntityList", TargetEntityList);
		__builder.AddComponentParameter(78, "RpaParameterSelectList", RpaParameterSelectList);
		__builder.AddComponentParameter(79, "Data", Data);
		__builder.AddComponentParameter(80, "AccessGroupsList", AccessGroupsList);
		__builder.AddComponentParameter(81, "TargetEntityParams", TargetEntityParams);
		__builder.AddComponentParameter(82, "ObservableEntityList", ObservableEntityList);
		__builder.AddComponentParameter(83, "ObservableEntityStatusList", ObservableEntityStatusList);
		__builder.AddComponentParameter(84, "Wizard", Wizard);
		__builder.AddComponentParameter(85, "IsDisabled", IsDisabled);
		__builder.AddComponentParameter(86, "ShowValidation", !string.IsNullOrEmpty(ValidationError));
		__builder.CloseComponent();
		__builder.AddMarkupContent(87, "\r\n\t\t<br />");
		// These close the section div and then the outer form div. Every OpenElement has a
		// matching CloseElement, and any added element must keep that balance.
		__builder.CloseElement();
		__builder.CloseElement();
	}
	/// <summary>
	/// Initialized with default!, so a parent that omits it hands null to every fieldset.
	/// </summary>
	[Microsoft.AspNetCore.Components.Parameter]
	[Microsoft.AspNetCore.Components.EditorRequired]
	public EventSubscriptionUpdateRequest Data { get; set; } = default!;

	/// <summary>
	/// Has no initializer, so it stays null unless the parent supplies it; it is passed unchanged
	/// to all three fieldsets.
	/// </summary>
	[Microsoft.AspNetCore.Components.Parameter]
	public WizardModel Wizard { get; set; }
	[Microsoft.AspNetCore.Components.Parameter]
	public bool IsDisabled { get; set; }
	/// <summary>
	/// Null or empty means no error; any other text is shown in the banner and turns on
	/// ShowValidation.
	/// </summary>
	[Microsoft.AspNetCore.Components.Parameter]
	public string ValidationError { get; set; }

	/// <summary>
	/// Supplies the three section titles from the SharedResource keys.
	/// </summary>
	[Microsoft.AspNetCore.Components.Inject]
	private IStringLocalizer<SharedResource> Localizer { get; set; }

	[Microsoft.AspNetCore.Components.Inject]
	private IFileVersionProvider FileVersionProvider { get; set; }

	/// <summary>
	/// List parameters start as empty lists, so an omitted one reaches the fieldsets empty rather
	/// than null. A parent can still pass null explicitly, and that null is forwarded as is.
	/// </summary>
	[Microsoft.AspNetCore.Components.Parameter]
	[Microsoft.AspNetCore.Components.EditorRequired]
	public List<SelectListItem> AccessGroupsList { get; set; } = new List<SelectListItem>();

	[Microsoft.AspNetCore.Components.Parameter]
	[Microsoft.AspNetCore.Components.EditorRequired]
	public List<SelectListItem> EntityTypeList { get; set; } = new List<SelectListItem>();

	[Microsoft.AspNetCore.Components.Parameter]
	[Microsoft.AspNetCore.Components.EditorRequired]
	public List<SelectListItem> ObservableEntityList { get; set; } = new List<SelectListItem>();

	[Microsoft.AspNetCore.Components.Parameter]
	[Microsoft.AspNetCore.Components.EditorRequired]
	public List<SelectListItem> ObservableEntityStatusList { get; set; } = new List<SelectListItem>();

	[Microsoft.AspNetCore.Components.Parameter]
	[Microsoft.AspNetCore.Components.EditorRequired]
	public List<SelectListItem> HandlerTypeList { get; set; } = new List<SelectListItem>();

	[Microsoft.AspNetCore.Components.Parameter]
	[Microsoft.AspNetCore.Components.EditorRequired]
	public List<SelectListItem> TargetEntityList { get; set; } = new List<SelectListItem>();

	/// <summary>
	/// Unlike the other lists, this one holds AccessGroupSelectListItem entries and is forwarded as
	/// that type.
	/// </summary>
	[Microsoft.AspNetCore.Components.Parameter]
	[Microsoft.AspNetCore.Components.EditorRequired]
	public List<AccessGroupSelectListItem> RpaParameterSelectList { get; set; } = new List<AccessGroupSelectListItem>();

	/// <summary>
	/// The only list parameter not marked EditorRequired; it still defaults to an empty list.
	/// </summary>
	[Microsoft.AspNetCore.Components.Parameter]
	public List<WorkDefinitionParamViewModel> TargetEntityParams { get; set; } = new List<WorkDefinitionParamViewModel>();
}
