/*
 * Renders a read-only summary of a work definition straight into a render tree, with no markup
 * file. BuildRenderTree walks the model section by section. Small static helpers wrap each
 * section, labelled field, text value, link and checkbox in its own region. Because every helper
 * opens a region, nested content can restart its sequence numbers at 0 while each call site keeps
 * a constant sequence, which Blazor's diffing relies on. Selection lists from the model are read
 * through their Selected flag, with "-" or a localized text shown when nothing is chosen.
 */
using Master.Pages.Common.Elements;
using Master.ViewModels.Utils;
using Master.ViewModels.WorkDefinitions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.Extensions.Localization;
using CommonResources = Master.Shared.SharedResource;

namespace Master.Pages.WorkDefinitions.Components;

public class WorkDefinitionView : ComponentBase
{
    private const string FormName = "WorkDefinitionParams";

    /// <summary>
    /// Added with no value to each element this class opens itself (the outer div, value spans and
    /// links), but not to child components.
    /// </summary>
    private const string ScopeAttribute = "b-enz9kwyji0";

    [Parameter, EditorRequired]
    public WorkDefinitionViewModelDetails Model { get; set; } = null!;

    [Inject]
    private IStringLocalizer<CommonResources> Localizer { get; set; } = null!;

    /// <summary>
    /// Takes only the first selected item; with no item selected this yields "-".
    /// </summary>
    private static string GetSelectedText<T>(List<T> items) where T : SelectListItem
        => items.FirstOrDefault(i => i.Selected)?.Text ?? "-";

    private static T? GetSelectedItem<T>(List<T> items) where T : SelectListItem
        => items.FirstOrDefault(i => i.Selected);

    /// <summary>
    /// Unlike GetSelectedText, this joins every selected group, e.g. "A, B", and falls back to "-"
    /// when none is selected.
    /// </summary>
    private string GetSelectedAgentGroups()
    {
        var selected = Model.AgentGroupsSelectList
            .Where(i => i.Selected)
            .Select(i => i.Text)
            .ToList();
        return selected.Count > 0 ? string.Join(", ", selected) : "-";
    }

    /// <summary>
    /// With no selected version, this shows the localized ActualVersion_text label instead of "-".
    /// </summary>
    private string GetSelectedProjectVersion()
    {
        var selected = Model.ProjectVersionsSelectList.FirstOrDefault(i => i.Selected);
        return selected?.Text ?? Localizer["ActualVersion_text"];
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "page-form pb-3");
        builder.AddAttribute(2, ScopeAttribute);

        AddField(builder, 3, Localizer["Name"], b => AddValue(b, 0, Model.Name));
        AddField(builder, 4, Localizer["Description"], b => AddValue(b, 0, Model.Description ?? "-"));

        // Top-level sequences 3–11 are fixed per call site; the lambdas restart at 0 because each
        // helper opens its own region.
        AddSection<FormSectionSlim>(builder, 5, b =>
            AddField(b, 0, Localizer["AccessGroup"], v => AddValue(v, 0, GetSelectedText(Model.AccessGroupsList))));

        AddSection<FormSectionSlim>(builder, 6, b =>
            AddField(b, 0, Localizer["AgentGroups"], v => AddValue(v, 0, GetSelectedAgentGroups())));

        AddSection<FormSectionSlim>(builder, 7, b =>
        {
            AddField(b, 0, Localizer["Project"],
                v => AddLink(v, 0, GetSelectedItem(Model.ProjectsSelectList), "/Projects/Edit/"));
            AddField(b, 1, Localizer["UsedProjectVersionId"], v => AddValue(v, 0, GetSelectedProjectVersion()));
        });

        AddSection<FormSectionSlim>(builder, 8, b =>
            AddField(b, 0, Localizer["ExecutionTimeout"],
                v => AddValue(v, 0, Model.ExecutionTimeout?.ToString() ?? "-")));

        AddSection<FormSectionSlim>(builder, 9, b =>
            AddField(b, 0, Localizer["LoggingMode"], v => AddValue(v, 0, GetSelectedText(Model.LoggingMods))));

        AddSection<FormSectionSlim>(builder, 10, b =>
        {
            AddField(b, 0, Localizer["WorkQueue"],
                v => AddLink(v, 0, GetSelectedItem(Model.WorkQueueSelectList), "/WorkItems?workQueueId="));

            // Queue limits and flags only appear when a work queue is selected; otherwise the
            // section holds just the queue field with its "-" placeholder.
            if (Model.WorkQueueSelectList.Any(i => i.Selected))
            {
                AddField(b, 1, Localizer["WorkQueueMaxUnhandledElements"],
                    v => AddValue(v, 0, Model.WorkQueueMaxUnhandledElements?.ToString() ?? "0"));
                AddField(b, 2, Localizer["WorkQueueStartTimeout"],
                    v => AddValue(v, 0, Model.WorkQueueStartTimeout?.ToString() ?? "-"));
                AddField(b, 3, Localizer["IsRepeatable"], v => AddCheckbox(v, 0, Model.IsRepeatable));
                AddField(b, 4, Localizer["CreateSession"], v => AddCheckbox(v, 0, Model.CreateSession));
            }
        });

        AddSection<FormSection>(builder, 11, b =>
        {
            // Parameters are matched by name at render time, so these strings must match
            // ParametersTableReadOnly's parameter names.
            b.OpenComponent<ParametersTableReadOnly>(0);
            b.AddComponentParameter(1, "RpaParameterSelectList", Model.RpaParameterSelectList);
            b.AddComponentParameter(2, "ParamsList", Model.WorkDefinitionParams);
            b.AddComponentParameter(3, "ControllerName", "WorkDefinitions");
            b.AddComponentParameter(4, "AllowProjectParametersLoading", true);
            b.AddComponentParameter(5, "AllowRpaParameters", true);
            b.AddComponentParameter(6, "ParametersFormName", FormName);
            b.CloseComponent();
        });

        builder.CloseElement();
    }

    /// <summary>
    /// Passes the content as the TSection component's ChildContent; the region keeps the sequence
    /// numbers used inside separate from the caller's.
    /// </summary>
    private static void AddSection<TSection>(RenderTreeBuilder builder, int sequence, RenderFragment content)
        where TSection : IComponent
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<TSection>(0);
        builder.AddComponentParameter(1, "ChildContent", content);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    private static void AddField(RenderTreeBuilder builder, int sequence, string label, RenderFragment content)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<FormField>(0);
        builder.AddComponentParameter(1, "Label", label);
        builder.AddComponentParameter(2, "ChildContent", content);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// The text is added as content, so a null value renders an empty span.
    /// </summary>
    private static void AddValue(RenderTreeBuilder builder, int sequence, string? text)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "form-field__value");
        builder.AddAttribute(2, ScopeAttribute);
        builder.AddContent(3, text);
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// A null item renders a "-" value span instead; that branch uses sequence 5, so it never
    /// shares a number with the link frames 0–4.
    /// </summary>
    private static void AddLink(RenderTreeBuilder builder, int sequence, SelectListItem? item, string hrefPrefix)
    {
        builder.OpenRegion(sequence);
        if (item != null)
        {
            builder.OpenElement(0, "a");
            builder.AddAttribute(1, "href", hrefPrefix + item.Value);
            builder.AddAttribute(2, "class", "form-field__link");
            builder.AddAttribute(3, ScopeAttribute);
            builder.AddContent(4, item.Text);
            builder.CloseElement();
        }
        else
        {
            AddValue(builder, 5, "-");
        }
        builder.CloseRegion();
    }

    /// <summary>
    /// Renders an unlabeled Checkbox and passes it a "disabled" parameter, so the flag is displayed
    /// alongside the other read-only values.
    /// </summary>
    private static void AddCheckbox(RenderTreeBuilder builder, int sequence, object isChecked)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<Checkbox>(0);
        builder.AddComponentParameter(1, "Label", "");
        builder.AddComponentParameter(2, "checked", isChecked);
        builder.AddComponentParameter(3, "disabled", "disabled");
        builder.CloseComponent();
        builder.CloseRegion();
    }
}
