/*
 * Renders an event subscription edit form by building the render tree in code. Each render first
 * checks whether ValidationError is non-empty and, if so, shows an alert with that text. It then
 * emits three localized section headers, each followed by a child fieldset component. The same
 * Data, Wizard, IsDisabled and validation flag go to all three fieldsets. The select lists are
 * split among them, and the second and third fieldsets both get the observable entity, handler,
 * target and parameter lists. Headers come from BuildSectionHeader, which wraps its elements in a
 * region so their sequence numbers can restart at zero.
 */
using Master.Pages.Common.Wizard.Models;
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

public partial class EventSubscriptionEditView : ComponentBase
{
	/// <summary>
	/// Added as a valueless attribute to every element and spliced into every raw markup string, so
	/// styles scoped by this attribute match all of the output; an element added without it would
	/// not get those styles.
	/// </summary>
	private const string ScopeAttribute = "b-s6c8a5jbk7";

	/// <summary>
	/// EditorRequired makes Razor tooling warn when a parent leaves the parameter out, and the
	/// empty default keeps an omitted list from being null.
	/// </summary>
	[Parameter, EditorRequired]
	public List<SelectListItem> AccessGroupsList { get; set; } = [];

	[Parameter, EditorRequired]
	public List<SelectListItem> EntityTypeList { get; set; } = [];

	[Parameter, EditorRequired]
	public List<SelectListItem> ObservableEntityList { get; set; } = [];

	[Parameter, EditorRequired]
	public List<SelectListItem> ObservableEntityStatusList { get; set; } = [];

	[Parameter, EditorRequired]
	public List<SelectListItem> HandlerTypeList { get; set; } = [];

	[Parameter, EditorRequired]
	public List<SelectListItem> TargetEntityList { get; set; } = [];

	[Parameter, EditorRequired]
	public List<AccessGroupSelectListItem> RpaParameterSelectList { get; set; } = [];

	/// <summary>
	/// Optional, unlike the lists above; if unset, it stays an empty list when handed to the two
	/// fieldsets that take it.
	/// </summary>
	[Parameter]
	public List<WorkDefinitionParamViewModel> TargetEntityParams { get; set; } = [];

	[Inject]
	private IStringLocalizer<SharedResource> Localizer { get; set; } = null!;

	[Inject]
	private IFileVersionProvider FileVersionProvider { get; set; } = null!;

	[Parameter, EditorRequired]
	public EventSubscriptionUpdateRequest Data { get; set; } = null!;

	[Parameter]
	public WizardModel? Wizard { get; set; }

	[Parameter]
	public bool IsDisabled { get; set; }

	/// <summary>
	/// Null and empty both count as no error, so no alert is drawn and ShowValidation is false for
	/// every fieldset.
	/// </summary>
	[Parameter]
	public string? ValidationError { get; set; }

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		// Computed once, so the alert and the three ShowValidation parameters agree within a
		// render.
		var showValidation = !string.IsNullOrEmpty(ValidationError);

		// Sequence numbers are fixed per call site. The alert block owns 3 to 8, so skipping it
		// leaves the later numbers unchanged, and the diff still matches the sections across
		// renders.
		builder.OpenElement(0, "div");
		builder.AddAttribute(1, "class", "event-subscription-form");
		builder.AddAttribute(2, ScopeAttribute);

		if (showValidation)
		{
			builder.OpenElement(3, "div");
			builder.AddAttribute(4, "class", "model-validation-error alert alert-danger");
			builder.AddAttribute(5, "role", "alert");
			builder.AddAttribute(6, ScopeAttribute);
			// Raw markup is not encoded or rewritten, so the scope attribute has to be
			// concatenated into the string by hand.
			builder.AddMarkupContent(7, "<i class=\"bi bi-exclamation-triangle-fill me-2\" " + ScopeAttribute + "></i>\n");
			// Written as text content, so any HTML in the message is encoded rather than rendered.
			builder.AddContent(8, ValidationError);
			builder.CloseElement();
		}

		builder.OpenElement(9, "div");
		builder.AddAttribute(10, "class", "event-subscription-section");
		builder.AddAttribute(11, ScopeAttribute);

		// Each header takes one outer sequence number here (12, 20, 35), and its inner numbers
		// stay inside its own region.
		BuildSectionHeader(builder, 12, "EventSubscriptions_EventBasicInfo");

		builder.OpenComponent<EventSubscriptionConfigurationFieldset>(13);
		builder.AddComponentParameter(14, "AccessGroupsList", AccessGroupsList);
		builder.AddComponentParameter(15, "Data", Data);
		builder.AddComponentParameter(16, "Wizard", Wizard);
		builder.AddComponentParameter(17, "IsDisabled", IsDisabled);
		builder.AddComponentParameter(18, "ShowValidation", showValidation);
		builder.CloseComponent();
		builder.AddMarkupContent(19, "<br " + ScopeAttribute + ">");

		BuildSectionHeader(builder, 20, "EventSubscriptions_EventSelection");

		builder.OpenComponent<ObservableEntityConfigurationFieldset>(21);
		builder.AddComponentParameter(22, "EntityTypeList", EntityTypeList);
		builder.AddComponentParameter(23, "ObservableEntityList", ObservableEntityList);
		builder.AddComponentParameter(24, "ObservableEntityStatusList", ObservableEntityStatusList);
		builder.AddComponentParameter(25, "Data", Data);
		builder.AddComponentParameter(26, "AccessGroupsList", AccessGroupsList);
		builder.AddComponentParameter(27, "HandlerTypeList", HandlerTypeList);
		builder.AddComponentParameter(28, "RpaParameterSelectList", RpaParameterSelectList);
		builder.AddComponentParameter(29, "TargetEntityList", TargetEntityList);
		builder.AddComponentParameter(30, "TargetEntityParams", TargetEntityParams);
		builder.AddComponentParameter(31, "Wizard", Wizard);
		builder.AddComponentParameter(32, "IsDisabled", IsDisabled);
		builder.AddComponentParameter(33, "ShowValidation", showValidation);
		builder.CloseComponent();
		builder.AddMarkupContent(34, "<br " + ScopeAttribute + ">");

		BuildSectionHeader(builder, 35, "EventSubscriptions_EventTargetAction");

		// Gets every list except EntityTypeList, which only the second fieldset receives.
		builder.OpenComponent<EventHandlerConfigurationFieldset>(36);
		builder.AddComponentParameter(37, "HandlerTypeList", HandlerTypeList);
		builder.AddComponentParameter(38, "TargetEntityList", TargetEntityList);
		builder.AddComponentParameter(39, "RpaParameterSelectList", RpaParameterSelectList);
		builder.AddComponentParameter(40, "Data", Data);
		builder.AddComponentParameter(41, "AccessGroupsList", AccessGroupsList);
		builder.AddComponentParameter(42, "TargetEntityParams", TargetEntityParams);
		builder.AddComponentParameter(43, "ObservableEntityList", ObservableEntityList);
		builder.AddComponentParameter(44, "ObservableEntityStatusList", ObservableEntityStatusList);
		builder.AddComponentParameter(45, "Wizard", Wizard);
		builder.AddComponentParameter(46, "IsDisabled", IsDisabled);
		builder.AddComponentParameter(47, "ShowValidation", showValidation);
		builder.CloseComponent();
		builder.AddMarkupContent(48, "<br " + ScopeAttribute + ">");

		// The first close ends the section wrapper and the second ends the outer form div; each
		// open must be paired in reverse order.
		builder.CloseElement();
		builder.CloseElement();
	}

	/// <summary>
	/// Inner numbers 0 to 12 only stay distinct across the three calls because OpenRegion starts a
	/// fresh sequence scope. The caller must pass a sequence unused elsewhere in its own method.
	/// </summary>
	private void BuildSectionHeader(RenderTreeBuilder builder, int sequence, string titleKey)
	{
		builder.OpenRegion(sequence);
		builder.OpenElement(0, "div");
		builder.AddAttribute(1, ScopeAttribute);
		builder.OpenElement(2, "div");
		builder.AddAttribute(3, "class", "separator-step-item");
		builder.AddAttribute(4, ScopeAttribute);
		builder.OpenElement(5, "div");
		builder.AddAttribute(6, "class", "separator-step-info");
		builder.AddAttribute(7, ScopeAttribute);
		builder.OpenElement(8, "span");
		builder.AddAttribute(9, "class", "separator-step-title");
		builder.AddAttribute(10, ScopeAttribute);
		// Value is the localized text for the key, written as encoded content.
		builder.AddContent(11, Localizer[titleKey].Value);
		builder.CloseElement();
		builder.CloseElement();
		// The decorator is a sibling of the info block inside the step item.
		builder.AddMarkupContent(12, "<div class=\"separator-step-decorator\" " + ScopeAttribute + "></div>");
		builder.CloseElement();
		builder.CloseElement();
		builder.CloseRegion();
	}
}
