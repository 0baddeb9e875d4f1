/*
 * Displays a work definition's parameters as a read-only three-column table inside a labelled
 * fieldset. For each parameter the table shows its name with the description as a tooltip, its
 * source, and its value. A parameter of type "custom" shows its own stored value. Any other
 * parameter is resolved by looking up its RPA parameter id in the supplied select list. Values
 * that are missing or cannot be resolved show as "-".
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.Linq;
using Master.Pages.Common.Elements;
using Master.Shared;
using Master.ViewModels.Utils;
using Master.ViewModels.WorkDefinitions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.Extensions.Localization;

namespace Master.Pages.WorkDefinitions.Components;

public class ParametersTableReadOnly : ComponentBase
{
    [Inject] private IStringLocalizer<SharedResource> Localizer { get; set; }

    [Inject] private IFileVersionProvider FileVersionProvider { get; set; }

    /// <summary>
    /// Defaults to an empty list, so when the parent does not set it the table renders a header and
    /// no rows.
    /// </summary>
    [Parameter] [EditorRequired]
    public List<WorkDefinitionParamViewModel> ParamsList { get; set; } = new();

    /// <summary>
    /// Used only by GetParameterValue to turn an RPA parameter id into its display text.
    /// </summary>
    [Parameter] [EditorRequired]
    public List<AccessGroupSelectListItem> RpaParameterSelectList { get; set; } = new();

    [Parameter] [EditorRequired]
    public bool AllowProjectParametersLoading { get; set; } = true;

    [Parameter] [EditorRequired]
    public bool AllowRpaParameters { get; set; } = true;

    [Parameter] [EditorRequired]
    public string ControllerName { get; set; }

    [Parameter] [EditorRequired]
    public string ParametersFormName { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "fieldset");
        builder.AddAttribute(1, "id", "parametersFieldSet");
        builder.OpenComponent<FormField>(2);
        builder.AddComponentParameter(3, "Label", Localizer["WorkDefinitionParams"].Value);
        // The method group becomes the FormField's child content, so the table is built inside the
        // field's label wrapper.
        builder.AddAttribute(4, "ChildContent", (RenderFragment)BuildParametersTable);
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// Builds the header row with three localized column titles, then one body row per entry in
    /// ParamsList, in list order.
    /// </summary>
    private void BuildParametersTable(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "table");
        builder.AddAttribute(1, "class", "parameters-table");

        builder.OpenElement(2, "thead");
        builder.AddAttribute(3, "class", "parameters-table__header");
        builder.OpenElement(4, "tr");

        builder.OpenElement(5, "th");
        builder.AddAttribute(6, "class", "parameters-table__header-cell parameters-table__header-cell--parameter");
        builder.OpenElement(7, "span");
        builder.AddAttribute(8, "class", "parameters-table__header-content");
        builder.AddContent(9, Localizer["ScriptParameter_header"].Value);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(10, "th");
        builder.AddAttribute(11, "class", "parameters-table__header-cell parameters-table__header-cell--source");
        builder.OpenElement(12, "span");
        builder.AddAttribute(13, "class", "parameters-table__header-content");
        builder.AddContent(14, Localizer["Source_header"].Value);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(15, "th");
        builder.AddAttribute(16, "class", "parameters-table__header-cell parameters-table__header-cell--value");
        builder.OpenElement(17, "span");
        builder.AddAttribute(18, "class", "parameters-table__header-content");
        builder.AddContent(19, Localizer["DataKeyOrValue_header"].Value);
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(20, "tbody");
        builder.AddAttribute(21, "class", "parameters-table__body");
        // Every pass reuses the same sequence numbers and no key is set, so Blazor matches rows by
        // position when the list changes.
        foreach (var param in ParamsList)
        {
            builder.OpenElement(22, "tr");
            builder.AddAttribute(23, "class", "parameters-table__row");

            builder.OpenElement(24, "td");
            builder.AddAttribute(25, "class", "parameters-table__cell parameters-table__cell--parameter");
            // The description becomes the cell's hover tooltip.
            builder.AddAttribute(26, "title", param.Description);
            builder.OpenElement(27, "span");
            builder.AddAttribute(28, "class", "parameters-table__cell-text");
            builder.AddContent(29, param.Name);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(30, "td");
            builder.AddAttribute(31, "class", "parameters-table__cell parameters-table__cell--source");
            builder.OpenElement(32, "span");
            builder.AddAttribute(33, "class", "parameters-table__cell-text");
            // The comparison is exact and case-sensitive, so only the lowercase "custom" gets the
            // value label and every other type, null included, gets the data label.
            builder.AddContent(34, (param.Type == "custom" ? Localizer["ValueComboItem"] : Localizer["DataComboItem"]).Value);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(35, "td");
            builder.AddAttribute(36, "class", "parameters-table__cell parameters-table__cell--value");
            builder.OpenElement(37, "span");
            builder.AddAttribute(38, "class", "parameters-table__cell-text");
            builder.AddContent(39, GetParameterValue(param));
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Matches the source column: the "custom" check here must agree with the one used for the
    /// label.
    /// </summary>
    private string GetParameterValue(WorkDefinitionParamViewModel param)
    {
        if (param.Type == "custom")
        {
            // A null value shows as "-"; an empty string is returned as is and leaves the cell
            // blank.
            return param.ParameterValue ?? "-";
        }

        // A non-custom parameter with no RPA id falls straight through to "-".
        if (param.RpaParameterId.HasValue)
        {
            // The id is formatted as a string and compared with each item's Value ignoring case;
            // for example RpaParameterId 42 matches an item whose Value is "42", and the first
            // match wins.
            var option = RpaParameterSelectList
                .FirstOrDefault(p => string.Equals(p.Value, $"{param.RpaParameterId}", StringComparison.InvariantCultureIgnoreCase));
            if (option != null)
            {
                return option.Text;
            }
        }

        // Reached when no id is set or no select item matches it.
        return "-";
    }
}
