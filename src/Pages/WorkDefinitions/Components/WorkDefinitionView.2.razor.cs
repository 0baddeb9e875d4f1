/*
 * Renders a read-only summary of a work definition model by building the Blazor render tree by
 * hand. The outer div holds the name and description fields, then several slim sections that each
 * wrap one or more labelled fields, then a full section holding a read-only parameters table. The
 * selection helpers turn select-list properties into display text, falling back to "-" or a
 * localized text when nothing is selected. Each static Render helper takes a starting sequence
 * number and uses a fixed run of numbers after it, so the callers space their numbers to leave
 * room for that run.
 */
using Master.Pages.Common.Elements;
using Master.Shared;
using Master.ViewModels.Utils;
using Master.ViewModels.WorkDefinitions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.Extensions.Localization;

namespace Master.Pages.WorkDefinitions.Components;

public class WorkDefinitionView : ComponentBase
{
    private const string FormName = "WorkDefinitionParams";
    /// <summary>
    /// Added as a valueless attribute to the outer div, to each value span and to each link. The
    /// placeholder markup in RenderLink repeats the same literal, so a change here must also be
    /// made there.
    /// </summary>
    private const string ScopeAttribute = "b-rtkosumfk7";
    
    [Parameter, EditorRequired]
    public required WorkDefinitionViewModelDetails Model { get; set; }
    
    [Inject]
    private IFileVersionProvider FileVersionProvider { get; set; }
    
    [Inject]
    private IStringLocalizer<SharedResource> Localizer { get; set; }
    
    /// <summary>
    /// Returns the text of the first selected item. Returns "-" when the list is empty or nothing
    /// is selected. Any further selected items are ignored.
    /// </summary>
    private static string GetSelectedText<T>(List<T> items) where T : SelectListItem
    {
        return items.FirstOrDefault(i => i.Selected)?.Text ?? "-" ; 
    }
    
    /// <summary>
    /// Returns the first selected item, or null. RenderLink turns null into a "-" placeholder.
    /// </summary>
    private static T? GetSelectedItem<T>(List<T> items) where T : SelectListItem
    {
        return items.FirstOrDefault(i => i.Selected);
    }

    /// <summary>
    /// Joins the text of every selected agent group, so selected groups A and B show as "A, B".
    /// With none selected, it shows "-".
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
    /// When no version is selected, the localized ActualVersion_text is shown instead of "-".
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

        // Sequence numbers are spaced to fit each helper's run: RenderField at 3 uses 3 to 5 and
        // RenderValue at 6 uses 6 to 9, so the separator after them takes 10.
        RenderField(builder, 3, Localizer["Name"], content => RenderValue(content, 6, Model.Name));
        builder.AddMarkupContent(10, "\n\n    ");

        RenderField(builder, 11, Localizer["Description"], content => RenderValue(content, 14, Model.Description ?? "-"));
        builder.AddMarkupContent(18, "\n\n    ");

        RenderSection(builder, 19, section =>
            RenderField(section, 21, Localizer["AccessGroup"],
                content => RenderValue(content, 24, GetSelectedText(Model.AccessGroupsList))));
        builder.AddMarkupContent(28, "\n\n    ");

        RenderSection(builder, 29, section =>
            RenderField(section, 31, Localizer["AgentGroups"],
                content => RenderValue(content, 34, GetSelectedAgentGroups())));
        builder.AddMarkupContent(38, "\n\n    ");

        RenderSection(builder, 39, section =>
        {
            // RenderLink reserves six numbers, 44 to 49, so the next separator starts at 50.
            RenderField(section, 41, Localizer["Project"],
                content => RenderLink(content, 44, GetSelectedItem(Model.ProjectsSelectList), "/Projects/Edit/"));
            section.AddMarkupContent(50, "\n\n        ");
            RenderField(section, 51, Localizer["UsedProjectVersionId"],
                content => RenderValue(content, 54, GetSelectedProjectVersion()));
        });
        builder.AddMarkupContent(58, "\n\n    ");

        RenderSection(builder, 59, section =>
            RenderField(section, 61, Localizer["ExecutionTimeout"],
                content => RenderValue(content, 64, Model.ExecutionTimeout?.ToString() ?? "-")));
        builder.AddMarkupContent(68, "\n\n    ");

        RenderSection(builder, 69, section =>
            RenderField(section, 71, Localizer["LoggingMode"],
                content => RenderValue(content, 74, GetSelectedText(Model.LoggingMods))));
        builder.AddMarkupContent(78, "\n\n    ");

        RenderSection(builder, 79, section =>
        {
            RenderField(section, 81, Localizer["WorkQueue"],
                content => RenderLink(content, 84, GetSelectedItem(Model.WorkQueueSelectList), "/WorkItems?workQueueId="));

            // The queue-specific fields appear only when a queue is selected. This is the same
            // condition under which the link above is rendered instead of the placeholder.
            if (Model.WorkQueueSelectList.Any(i => i.Selected))
            {
                // A missing maximum shows as "0", whereas the missing timeout below shows "-".
                RenderField(section, 90, Localizer["WorkQueueMaxUnhandledElements"],
                    content => RenderValue(content, 93, Model.WorkQueueMaxUnhandledElements?.ToString() ?? "0"));
                RenderField(section, 97, Localizer["WorkQueueStartTimeout"],
                    content => RenderValue(content, 100, Model.WorkQueueStartTimeout?.ToString() ?? "-"));
                RenderField(section, 104, Localizer["IsRepeatable"],
                    content => RenderCheckbox(content, 107, Model.IsRepeatable));
                RenderField(section, 111, Localizer["CreateSession"],
                    content => RenderCheckbox(content, 114, Model.CreateSession));
            }
        });
        builder.AddMarkupContent(118, "\n\n    ");

        // The parameters table sits in a full FormSection rather than a slim one. It receives the
        // model's RPA parameter list and its work definition parameters, with both loading flags
        // set to true.
        builder.OpenComponent<FormSection>(119);
        builder.AddAttribute(120, "ChildContent", (RenderFragment)(section =>
        {
            section.OpenComponent<ParametersTableReadOnly>(121);
            section.AddComponentParameter(122, "RpaParameterSelectList", Model.RpaParameterSelectList);
            section.AddComponentParameter(123, "ParamsList", Model.WorkDefinitionParams);
            section.AddComponentParameter(124, "ControllerName", "WorkDefinitions");
            section.AddComponentParameter(125, "AllowProjectParametersLoading", true);
            section.AddComponentParameter(126, "AllowRpaParameters", true);
            section.AddComponentParameter(127, "ParametersFormName", FormName);
            section.CloseComponent();
        }));
        builder.CloseComponent();

        builder.CloseElement();
    }

    /// <summary>
    /// Uses two numbers: the component at sequence and its ChildContent at sequence + 1.
    /// </summary>
    private static void RenderSection(RenderTreeBuilder builder, int sequence, RenderFragment childContent)
    {
        builder.OpenComponent<FormSectionSlim>(sequence);
        builder.AddAttribute(sequence + 1, "ChildContent", childContent);
        builder.CloseComponent();
    }

    /// <summary>
    /// Uses three numbers: the component, its Label and its ChildContent.
    /// </summary>
    private static void RenderField(RenderTreeBuilder builder, int sequence, string label, RenderFragment childContent)
    {
        builder.OpenComponent<FormField>(sequence);
        builder.AddComponentParameter(sequence + 1, "Label", label);
        builder.AddAttribute(sequence + 2, "ChildContent", childContent);
        builder.CloseComponent();
    }

    /// <summary>
    /// Uses sequence through sequence + 3 for the span, its class, the scope attribute and the
    /// text.
    /// </summary>
    private static void RenderValue(RenderTreeBuilder builder, int sequence, string? value)
    {
        builder.OpenElement(sequence, "span");
        builder.AddAttribute(sequence + 1, "class", "form-field__value");
        builder.AddAttribute(sequence + 2, ScopeAttribute);
        builder.AddContent(sequence + 3, value);
        builder.CloseElement();
    }

    /// <summary>
    /// With an item, emits a link whose href is the prefix followed by the item's value, for
    /// example "/Projects/Edit/" plus the selected project's value. Without an item, emits a "-"
    /// span as raw markup at sequence + 5, so the two branches never share a sequence number.
    /// </summary>
    private static void RenderLink(RenderTreeBuilder builder, int sequence, SelectListItem? item, string hrefPrefix)
    {
        if (item != null)
        {
            builder.OpenElement(sequence, "a");
            builder.AddAttribute(sequence + 1, "href", hrefPrefix + item.Value);
            builder.AddAttribute(sequence + 2, "class", "form-field__link");
            builder.AddAttribute(sequence + 3, ScopeAttribute);
            builder.AddContent(sequence + 4, item.Text);
            builder.CloseElement();
            return;
        }

        builder.AddMarkupContent(sequence + 5, "<span class=\"form-field__value\" b-rtkosumfk7>-</span>");
    }

    /// <summary>
    /// Passes the flag as "checked", the string "disabled" and an empty label to the Checkbox
    /// component.
    /// </summary>
    private static void RenderCheckbox(RenderTreeBuilder builder, int sequence, bool isChecked)
    {
        builder.OpenComponent<Checkbox>(sequence);
        builder.AddComponentParameter(sequence + 1, "Label", "");
        builder.AddComponentParameter(sequence + 2, "checked", isChecked);
        builder.AddComponentParameter(sequence + 3, "disabled", "disabled");
        builder.CloseComponent();
    }
}
