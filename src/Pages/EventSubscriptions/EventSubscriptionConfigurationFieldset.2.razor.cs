/*
 * Renders the general part of an event subscription form (name, description, access group and an
 * active checkbox) as a hand-built fieldset inside a FormSection. In a wizard, the observed entity
 * and handler values from the other step are echoed as hidden inputs, each with an id. Changing
 * the access group runs a browser-side script that blanks the observed entity, status and action
 * entity fields by id and empties the work definition parameter list. When IsDisabled is set, each
 * input is replaced by a read-only span.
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

using EVVIVIO.Master.EventHandling.Contracts.Models;

namespace Master.Pages.EventSubscriptions;

public class EventSubscriptionConfigurationFieldset : OobSwappableComponent
{
    /// <summary>
    /// The verbatim string holds a doubled backslash, which is one backslash once the browser
    /// parses the JavaScript literal, so jQuery receives "\." and matches the dot in ids such as
    /// Data.ObservableEntityId literally rather than as a class selector.
    /// </summary>
    private const string ResetDependentFieldsScript =
        @"$('#Data\\.ObservableEntityId').val(null);$('#Data\\.ObservableEntityStatus').val(null);$('#Data\\.ActionEntityId').val(null);$('#wdParametersList').empty();";

    [Parameter, EditorRequired]
    public EventSubscriptionApiModel Data { get; set; } = null!;

    [Parameter] public WizardModel? Wizard { get; set; }
    [Parameter] public bool IsDisabled { get; set; }
    [Parameter] public bool ShowValidation { get; set; }

    [Parameter, EditorRequired]
    public List<SelectListItem> AccessGroupsList { get; set; } = new();

    [Inject]
    private IStringLocalizer<SharedResource> Localizer { get; set; } = null!;

    /// <summary>
    /// For example, if no access group is marked Selected, the read-only view shows "-".
    /// </summary>
    private static string GetSelectedText<T>(List<T> items) where T : SelectListItem
        => items.FirstOrDefault(i => i.Selected)?.Text ?? "-";

    [Inject]
    private IFileVersionProvider FileVersionProvider { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FormSection>(0);
        builder.AddComponentParameter(1, "ChildContent", (RenderFragment)BuildFieldset);
        builder.CloseComponent();
    }

    private void BuildFieldset(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "fieldset");
        // The id is fixed here, and no SwapModeAttributes are added to this fieldset.
        builder.AddAttribute(1, "id", "EventSubscriptionConfigurationFieldsetId");

        if (Wizard != null)
        {
            // AddHiddenInput gives these inputs an id equal to their name, which lets the reset
            // script clear them in wizard mode.
            AddHiddenInput(builder, 2, "Data.ObservableEntityType", Data.ObservableEntityType);
            AddHiddenInput(builder, 3, "Data.ObservableEntityId", Data.ObservableEntityId);
            AddHiddenInput(builder, 4, "Data.ObservableEntityStatus", Data.ObservableEntityStatus);
            AddHiddenInput(builder, 5, "Data.HandlerType", Data.HandlerType);
            AddHiddenInput(builder, 6, "Data.ActionEntityId", Data.ActionEntityId);
        }

        // Name is the only field marked required. It shows an error only when validation is on and
        // Name is null or empty.
        AddFormField(builder, 7, Localizer["Name"], "Data.Name",
            true, ShowValidation && string.IsNullOrEmpty(Data.Name), BuildNameInput);

        // Passing null for isRequired and hasError leaves both FormField parameters unset.
        AddFormField(builder, 8, Localizer["Description"], "Data.Description",
            null, null, BuildDescriptionInput);

        AddFormField(builder, 9, Localizer["AccessGroup"], "Data.AccessGroupId",
            null, null, BuildAccessGroupInput);

        AddFormField(builder, 10, Localizer["EventSubscriptions_SubscriptionStatus"], "Data.IsActive",
            null, null, BuildStatusInput);

        builder.CloseElement();
    }

    private void BuildNameInput(RenderTreeBuilder builder)
    {
        if (IsDisabled)
        {
            AddReadOnlyValue(builder, 0, Data.Name);
            return;
        }

        builder.OpenComponent<TextInput>(1);
        builder.AddComponentParameter(2, "name", "Data.Name");
        builder.AddComponentParameter(3, "id", "Name");
        builder.AddComponentParameter(4, "value", Data.Name);
        builder.CloseComponent();
    }

    private void BuildDescriptionInput(RenderTreeBuilder builder)
    {
        if (IsDisabled)
        {
            AddReadOnlyValue(builder, 0, Data.Description);
            return;
        }

        builder.OpenComponent<TextInput>(1);
        builder.AddComponentParameter(2, "name", "Data.Description");
        builder.AddComponentParameter(3, "id", "Description");
        builder.AddComponentParameter(4, "value", Data.Description);
        builder.AddComponentParameter(5, "Multiline", true);
        builder.CloseComponent();
    }

    private void BuildAccessGroupInput(RenderTreeBuilder builder)
    {
        if (IsDisabled)
        {
            AddReadOnlyValue(builder, 0, GetSelectedText(AccessGroupsList));
            return;
        }

        builder.OpenElement(1, "div");
        // hx-on:change runs the script in the browser when the select inside changes. This wrapper
        // sets no htmx request attributes.
        builder.AddAttribute(2, "hx-on:change", ResetDependentFieldsScript);
        builder.OpenComponent<HtmxSelect<SelectListItem>>(3);
        builder.AddComponentParameter(4, "name", "Data.AccessGroupId");
        builder.AddComponentParameter(5, "id", "Data.AccessGroupId");
        builder.AddComponentParameter(6, "Items", AccessGroupsList);
        builder.CloseComponent();
        builder.CloseElement();
    }

    private void BuildStatusInput(RenderTreeBuilder builder)
    {
        if (IsDisabled)
        {
            // The read-only view shows the localized Active or Inactive label instead of the raw
            // bool.
            AddReadOnlyValue(builder, 0,
                Data.IsActive ? Localizer["EventSubscriptions_Active"] : Localizer["EventSubscriptions_Inactive"]);
            return;
        }

        // The checkbox is written before a hidden "false" input of the same name. An unchecked box
        // posts nothing, so only "false" is sent. A checked box posts "true" then "false", and
        // ASP.NET Core binds a bool from the first value.
        builder.OpenElement(1, "div");
        builder.OpenElement(2, "input");
        builder.AddAttribute(3, "type", "checkbox");
        builder.AddAttribute(4, "name", "Data.IsActive");
        builder.AddAttribute(5, "value", "true");
        // Blazor renders a bool attribute only when it is true, so "checked" appears only for
        // active subscriptions.
        builder.AddAttribute(6, "checked", Data.IsActive);
        builder.CloseElement();
        builder.AddMarkupContent(7, "<input type=\"hidden\" name=\"Data.IsActive\" value=\"false\">");
        builder.OpenElement(8, "span");
        builder.AddContent(9, (string)Localizer["EventSubscriptions_Active"]);
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// The id is set equal to the name, so hidden inputs such as Data.ObservableEntityId can be
    /// found by the access group reset script.
    /// </summary>
    private static void AddHiddenInput(RenderTreeBuilder builder, int sequence, string name, object? value)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "input");
        builder.AddAttribute(1, "type", "hidden");
        builder.AddAttribute(2, "name", name);
        builder.AddAttribute(3, "id", name);
        builder.AddAttribute(4, "value", value);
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
    /// A region restarts the sequence numbers at 0 for each field. A null in isRequired or hasError
    /// skips that parameter, so FormField falls back to its default.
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
