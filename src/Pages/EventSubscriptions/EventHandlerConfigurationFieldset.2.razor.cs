/*
 * Renders the handler half of an event subscription form: a fieldset with a handler type radio
 * list, an action entity select and a parameters table, all drawn by hand through
 * RenderTreeBuilder inside a FormSection. Both inputs sit in wrappers that post through htmx on
 * change and swap the whole fieldset by its id (outerHTML), so the server re-renders this
 * component with refreshed lists and parameters. In a wizard, the values from the subscription
 * step are echoed as hidden inputs. When IsDisabled is set, every input becomes a read-only span
 * and the read-only parameters table is used.
 */
using System.Collections.Generic;
using System.Linq;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.Extensions.Localization;

using Master.Pages.Common.Elements;
using Master.Pages.Common.Wizard.Models;
using Master.Pages.WorkDefinitions.Components;
using Master.Shared;
using Master.ViewModels.Utils;
using Master.ViewModels.WorkDefinitions;

using EVVIVIO.Master.EventHandling.Contracts.Models;

namespace Master.Pages.EventSubscriptions;

/// <summary>
/// SwapModeAttributes comes from OobSwappableComponent and is spread onto the fieldset, so the base
/// class decides how the fieldset takes part in swaps.
/// </summary>
public class EventHandlerConfigurationFieldset : OobSwappableComponent
{
    /// <summary>
    /// Passed to the parameters table as ParametersFormName, the form-name prefix it is given.
    /// </summary>
    public const string FormName = "Data.ActionParameters";

    /// <summary>
    /// Serves as both the fieldset id and the "#"-prefixed hx-target of both inputs, so a swap
    /// lands on this fieldset only while the id stays unique on the page.
    /// </summary>
    private const string FieldsetId = "EventHandlerConfigurationFieldsetId";

    [Parameter, EditorRequired]
    public EventSubscriptionApiModel Data { get; set; } = null!;

    [Parameter] public WizardModel? Wizard { get; set; }
    [Parameter] public bool IsDisabled { get; set; }
    [Parameter] public bool ShowValidation { get; set; }

    [Parameter, EditorRequired]
    public List<SelectListItem> HandlerTypeList { get; set; } = new();

    [Parameter, EditorRequired]
    public List<SelectListItem> TargetEntityList { get; set; } = new();

    [Parameter, EditorRequired]
    public List<AccessGroupSelectListItem> RpaParameterSelectList { get; set; } = new();

    [Parameter, EditorRequired]
    public List<WorkDefinitionParamViewModel> TargetEntityParams { get; set; } = new();

    [Parameter]
    public List<SelectListItem> EntityTypeList { get; set; } = new();

    [Parameter]
    public List<SelectListItem> ObservableEntityList { get; set; } = new();

    [Parameter]
    public List<SelectListItem> ObservableEntityStatusList { get; set; } = new();

    [Parameter]
    public List<SelectListItem> AccessGroupsList { get; set; } = new();

    [Inject]
    private IStringLocalizer<SharedResource> Localizer { get; set; } = null!;

    /// <summary>
    /// Takes the Text of the first item whose Selected flag is true. With items A (unselected) and
    /// B (selected) it returns "B". It returns "-" when the list is empty or nothing is selected.
    /// </summary>
    private static string GetSelectedText<T>(List<T> items) where T : SelectListItem
        => items.FirstOrDefault(i => i.Selected)?.Text ?? "-";

    [Inject]
    private IFileVersionProvider FileVersionProvider { get; set; } = null!;

    /// <summary>
    /// The fieldset is passed to FormSection as its ChildContent fragment, so it renders inside
    /// that section.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FormSection>(0);
        builder.AddComponentParameter(1, "ChildContent", (RenderFragment)BuildFieldset);
        builder.CloseComponent();
    }

    private void BuildFieldset(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "fieldset");
        builder.AddAttribute(1, "id", FieldsetId);
        builder.AddMultipleAttributes(2, SwapModeAttributes);

        // With a wizard, the subscription fields are not rendered as inputs here, so they are sent
        // as hidden fields that are posted along with this step.
        if (Wizard != null)
        {
            AddHiddenInput(builder, 3, "Data.Name", Data.Name);
            AddHiddenInput(builder, 4, "Data.Description", Data.Description);
            AddHiddenInput(builder, 5, "Data.AccessGroupId", Data.AccessGroupId);
            AddHiddenInput(builder, 6, "Data.ObservableEntityType", Data.ObservableEntityType);
            AddHiddenInput(builder, 7, "Data.ObservableEntityId", Data.ObservableEntityId);
            AddHiddenInput(builder, 8, "Data.ObservableEntityStatus", Data.ObservableEntityStatus);
            // The bool is written as the text "True" or "False" rather than passed raw.
            AddHiddenInput(builder, 9, "Data.IsActive", Data.IsActive ? "True" : "False");
        }

        // hasError is null, so HasError is not set at all and FormField keeps its own default.
        AddFormField(builder, 10, Localizer["EventSubscriptions_EventHandlerType"], "Data.HandlerType",
            true, null, BuildHandlerTypeInput);

        // The error is flagged only when validation is shown and ActionEntityId is null or empty.
        AddFormField(builder, 11, Localizer["EventSubscriptions_ActionEntity"], "Data.ActionEntityId",
            true, ShowValidation && string.IsNullOrEmpty(Data.ActionEntityId), BuildActionEntityInput);

        builder.OpenComponent<FormSection>(12);
        builder.AddComponentParameter(13, "ChildContent", (RenderFragment)BuildParametersTable);
        builder.CloseComponent();

        builder.CloseElement();
    }

    private void BuildHandlerTypeInput(RenderTreeBuilder builder)
    {
        // The wrapper carries the htmx attributes, so a change event bubbling up from any radio
        // posts to UpdateEventHandlerType, and the response replaces the whole fieldset.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "hx-trigger", "change");
        builder.AddAttribute(2, "hx-post", "/EventSubscriptions/UpdateEventHandlerType");
        builder.AddAttribute(3, "hx-target", "#" + FieldsetId);
        builder.AddAttribute(4, "hx-swap", "outerHTML");

        // The selected item's Text is used as the localizer key, so a missing selection looks up
        // "-".
        if (IsDisabled)
        {
            AddReadOnlyValue(builder, 5, Localizer[GetSelectedText(HandlerTypeList)]);
        }
        else
        {
            builder.OpenComponent<HtmxRadio<SelectListItem>>(6);
            builder.AddComponentParameter(7, "name", "Data.HandlerType");
            builder.AddComponentParameter(8, "Items", HandlerTypeList);
            builder.CloseComponent();
        }

        builder.CloseElement();
    }

    private void BuildActionEntityInput(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "hx-trigger", "change");
        builder.AddAttribute(2, "hx-target", "#" + FieldsetId);
        builder.AddAttribute(3, "hx-swap", "outerHTML");
        builder.AddAttribute(4, "hx-post", "/EventSubscriptions/UpdateActionEntity");

        // Unlike the handler type, the entity name is shown as is, without localization.
        if (IsDisabled)
        {
            AddReadOnlyValue(builder, 5, GetSelectedText(TargetEntityList));
        }
        else
        {
            builder.OpenComponent<HtmxSelect<SelectListItem>>(6);
            builder.AddComponentParameter(7, "name", "Data.ActionEntityId");
            builder.AddComponentParameter(8, "id", "Data.ActionEntityId");
            builder.AddComponentParameter(9, "Items", TargetEntityList);
            builder.CloseComponent();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// The two branches use different sequence numbers (0 and 1), so the renderer treats the
    /// read-only and editable tables as distinct content and does not reuse one for the other.
    /// </summary>
    private void BuildParametersTable(RenderTreeBuilder builder)
    {
        if (IsDisabled)
        {
            AddParametersTable<ParametersTableReadOnly>(builder, 0, false);
            return;
        }

        // Project and RPA parameters are enabled only for the WorkDefinition handler type. The
        // read-only table always gets false.
        var allowWorkDefinitionParameters = Data.HandlerType == EventHandlerActionTypes.WorkDefinition;
        AddParametersTable<ParametersTable>(builder, 1, allowWorkDefinitionParameters);
    }

    /// <summary>
    /// The region restarts numbering at 0, so callers supply only one sequence slot. One flag
    /// drives both AllowProjectParametersLoading and AllowRpaParameters.
    /// </summary>
    private void AddParametersTable<TTable>(RenderTreeBuilder builder, int sequence, bool allowExtraParameters)
        where TTable : IComponent
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<TTable>(0);
        builder.AddComponentParameter(1, "RpaParameterSelectList", RpaParameterSelectList);
        builder.AddComponentParameter(2, "ParamsList", TargetEntityParams);
        builder.AddComponentParameter(3, "ControllerName", "EventSubscriptions");
        builder.AddComponentParameter(4, "ParametersFormName", FormName);
        builder.AddComponentParameter(5, "AllowProjectParametersLoading", allowExtraParameters);
        builder.AddComponentParameter(6, "AllowRpaParameters", allowExtraParameters);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Writes name and value but no id. The subscription fieldset's variant also sets an id.
    /// </summary>
    private static void AddHiddenInput(RenderTreeBuilder builder, int sequence, string name, object? value)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "input");
        builder.AddAttribute(1, "type", "hidden");
        builder.AddAttribute(2, "name", name);
        builder.AddAttribute(3, "value", value);
        builder.CloseElement();
        builder.CloseRegion();
    }

    private static void AddReadOnlyValue(RenderTreeBuilder builder, int sequence, string? text)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "form-field__value");
        builder.AddContent(2, text);
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// isRequired and hasError are nullable. A null leaves that FormField parameter unset instead
    /// of passing false. Wrapping the field in a region lets each call reuse sequences 0 to 5.
    /// </summary>
    private static void AddFormField(RenderTreeBuilder builder, int sequence, string label, string inputId,
        bool? isRequired, bool? hasError, RenderFragment content)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<FormField>(0);
        builder.AddComponentParameter(1, "Label", label);
        builder.AddComponentParameter(2, "InputId", inputId);
        if (isRequired.HasValue)
        {
            builder.AddComponentParameter(3, "IsRequired", isRequired.Value);
        }
        if (hasError.HasValue)
        {
            builder.AddComponentParameter(4, "HasError", hasError.Value);
        }
        builder.AddComponentParameter(5, "ChildContent", content);
        builder.CloseComponent();
        builder.CloseRegion();
    }
}
