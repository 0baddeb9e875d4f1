/*
 * Renders the event subscription form as a three-step wizard by building the render tree by hand.
 * The Wizard component sits inside two divs, and its child content is three WizardStep components:
 * subscription settings, the observed entity and the event handler. Every step's fieldset receives
 * the same Data request and Wizard model along with the select lists. Which step shows, and
 * whether validation is flagged, are read from the Wizard model at each render.
 */
namespace Master.Pages.EventSubscriptions;

using Master.Pages.Common.Wizard;
using Master.Pages.Common.Wizard.Models;
using Master.ViewModels.Utils;
using Master.ViewModels.WorkDefinitions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.Extensions.Localization;
using EVVIVIO.Master.EventHandling.Contracts.Models;
using WizardComponent = Master.Pages.Common.Wizard.Wizard;

public class EventSubscriptionView : ComponentBase
{
    /// <summary>
    /// Added without a value to each HTML element this component opens itself; the child components
    /// rendered here are not given it.
    /// </summary>
    private const string ScopeAttribute = "b-dhzyclmdsd";
    /// <summary>
    /// Whitespace markup placed between the step components in the wizard's child content.
    /// </summary>
    private const string StepSeparator = "\r\n\r\n\t\t\t";

    [Parameter][EditorRequired] public EventSubscriptionCreateRequest Data { get; set; }
    /// <summary>
    /// Supplies the current step index and validation error read during rendering, and is also
    /// passed to the Wizard component and to each fieldset.
    /// </summary>
    [Parameter][EditorRequired] public WizardModel Wizard { get; set; }
    [Parameter] public bool IsDisabled { get; set; }

    [Inject] private IStringLocalizer<Shared.SharedResource> Localizer { get; set; }
    [Inject] private IFileVersionProvider FileVersionProvider { get; set; }

    /// <summary>
    /// These lists are passed through unchanged. The second step's fieldset gets every list, the
    /// third gets every list except EntityTypeList, and the first gets only AccessGroupsList.
    /// </summary>
    [Parameter][EditorRequired] public List<SelectListItem> AccessGroupsList { get; set; } = [];
    [Parameter][EditorRequired] public List<SelectListItem> EntityTypeList { get; set; } = [];
    [Parameter][EditorRequired] public List<SelectListItem> ObservableEntityList { get; set; } = [];
    [Parameter][EditorRequired] public List<SelectListItem> ObservableEntityStatusList { get; set; } = [];
    [Parameter][EditorRequired] public List<SelectListItem> HandlerTypeList { get; set; } = [];
    [Parameter][EditorRequired] public List<SelectListItem> TargetEntityList { get; set; } = [];
    [Parameter][EditorRequired] public List<AccessGroupSelectListItem> RpaParameterSelectList { get; set; } = [];
    [Parameter] public List<WorkDefinitionParamViewModel> TargetEntityParams { get; set; } = [];

    /// <summary>
    /// Recomputed on each access from the model's current error. Null or empty gives false, and any
    /// text gives true.
    /// </summary>
    private bool ShowValidation => !string.IsNullOrEmpty(Wizard.ValidationError);

    /// <summary>
    /// The steps are not rendered directly here. They are handed to the Wizard as ChildContent, so
    /// they appear wherever the Wizard component emits its child content.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "event-subscription-form");
        builder.AddAttribute(2, ScopeAttribute);
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "event-subscription-section");
        builder.AddAttribute(5, ScopeAttribute);
        builder.OpenComponent<WizardComponent>(6);
        builder.AddComponentParameter(7, "Model", Wizard);
        builder.AddAttribute(8, "ChildContent", (RenderFragment)RenderSteps);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Binds each index to its content: CurrentStepIndex 0 means subscription settings, 1 the
    /// observed entity and 2 the event handler.
    /// </summary>
    private void RenderSteps(RenderTreeBuilder builder)
    {
        RenderStep(builder, 0, RenderSubscriptionConfiguration);
        builder.AddMarkupContent(10, StepSeparator);
        RenderStep(builder, 1, RenderObservableEntityConfiguration);
        builder.AddMarkupContent(11, StepSeparator);
        RenderStep(builder, 2, RenderEventHandlerConfiguration);
    }

    private void RenderStep(RenderTreeBuilder builder, int stepIndex, RenderFragment content)
    {
        builder.OpenComponent<WizardStep>(0);
        builder.AddComponentParameter(1, "StepIndex", stepIndex);
        // IsActive and IsVisible come from the same comparison, so they are always equal. With
        // CurrentStepIndex 1, only the observed entity step gets true; an index outside 0 to 2
        // leaves every step false.
        builder.AddComponentParameter(2, "IsActive", Wizard.CurrentStepIndex == stepIndex);
        builder.AddComponentParameter(3, "IsVisible", Wizard.CurrentStepIndex == stepIndex);
        builder.AddAttribute(4, "ChildContent", content);
        builder.CloseComponent();
    }

    /// <summary>
    /// Unlike the other two steps, this fieldset is not wrapped in an extra fieldset element with
    /// an id, and it is the only one that receives IsDisabled.
    /// </summary>
    private void RenderSubscriptionConfiguration(RenderTreeBuilder builder)
    {
        builder.OpenComponent<EventSubscriptionConfigurationFieldset>(0);
        builder.AddComponentParameter(1, "AccessGroupsList", AccessGroupsList);
        builder.AddComponentParameter(2, "Data", Data);
        builder.AddComponentParameter(3, "Wizard", Wizard);
        builder.AddComponentParameter(4, "IsDisabled", IsDisabled);
        builder.AddComponentParameter(5, "ShowValidation", ShowValidation);
        builder.CloseComponent();
    }

    private void RenderObservableEntityConfiguration(RenderTreeBuilder builder)
    {
        // Wraps the child fieldset in a fieldset with a fixed id, marked with the scope attribute.
        builder.OpenElement(0, "fieldset");
        builder.AddAttribute(1, "id", "ObservableEntityConfigurationId");
        builder.AddAttribute(2, ScopeAttribute);
        builder.OpenComponent<ObservableEntityConfigurationFieldset>(3);
        builder.AddComponentParameter(4, "EntityTypeList", EntityTypeList);
        builder.AddComponentParameter(5, "ObservableEntityList", ObservableEntityList);
        builder.AddComponentParameter(6, "ObservableEntityStatusList", ObservableEntityStatusList);
        builder.AddComponentParameter(7, "Data", Data);
        builder.AddComponentParameter(8, "AccessGroupsList", AccessGroupsList);
        builder.AddComponentParameter(9, "HandlerTypeList", HandlerTypeList);
        builder.AddComponentParameter(10, "RpaParameterSelectList", RpaParameterSelectList);
        builder.AddComponentParameter(11, "TargetEntityList", TargetEntityList);
        builder.AddComponentParameter(12, "TargetEntityParams", TargetEntityParams);
        builder.AddComponentParameter(13, "Wizard", Wizard);
        builder.AddComponentParameter(14, "ShowValidation", ShowValidation);
        builder.CloseComponent();
        builder.CloseElement();
    }

    private void RenderEventHandlerConfiguration(RenderTreeBuilder builder)
    {
        // Uses the same wrapper as the observed entity step, with its own fixed id.
        builder.OpenElement(0, "fieldset");
        builder.AddAttribute(1, "id", "EventHandlerConfigurationFieldsetId");
        builder.AddAttribute(2, ScopeAttribute);
        builder.OpenComponent<EventHandlerConfigurationFieldset>(3);
        builder.AddComponentParameter(4, "HandlerTypeList", HandlerTypeList);
        builder.AddComponentParameter(5, "TargetEntityList", TargetEntityList);
        builder.AddComponentParameter(6, "RpaParameterSelectList", RpaParameterSelectList);
        builder.AddComponentParameter(7, "Data", Data);
        builder.AddComponentParameter(8, "AccessGroupsList", AccessGroupsList);
        builder.AddComponentParameter(9, "TargetEntityParams", TargetEntityParams);
        builder.AddComponentParameter(10, "ObservableEntityList", ObservableEntityList);
        builder.AddComponentParameter(11, "ObservableEntityStatusList", ObservableEntityStatusList);
        builder.AddComponentParameter(12, "Wizard", Wizard);
        builder.AddComponentParameter(13, "ShowValidation", ShowValidation);
        builder.CloseComponent();
        builder.CloseElement();
    }
}
