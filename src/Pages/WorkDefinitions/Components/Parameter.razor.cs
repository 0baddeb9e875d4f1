/*
 * Renders one editable row of a work-definition parameters table as server-side markup: a name
 * cell, a source cell, a value cell, a delete button and a hidden description field. Every form
 * field name is built from ParametersFormName and Index, so the row posts back as one element of
 * an indexed collection. Changing the source or the selected data item posts the row to the
 * controller's UpdateParameter action with htmx, and the response replaces the row by its id. The
 * delete button instead posts to RemoveParameterRow and replaces the whole parameters field set.
 */
using Master.Pages.Common.Elements;
using Master.ViewModels.Utils;
using Master.ViewModels.WorkDefinitions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Master.Shared;
using Master.HtmlHelpers;
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Mvc.ViewFeatures;

namespace Master.Pages.WorkDefinitions.Components;

public class Parameter : OobSwappableComponent
{
    /// <summary>
    /// Added as a bare attribute to every rendered element, so that styles keyed on this attribute
    /// match the markup built here.
    /// </summary>
    private const string ScopeId = "b-kpv66053lu";
    private const string Separator = "\r\n\r\n    ";

    [Inject] private IStringLocalizer<SharedResource> Localizer { get; set; } = default!;
    [Inject] private IFileVersionProvider FileVersionProvider { get; set; } = default!;

    [Parameter, EditorRequired]
    public WorkDefinitionParamViewModel ParameterViewModel { get; set; } = default!;
    
    /// <summary>
    /// Index appears in the row id, the field names and both action URLs. Two rows sharing an Index
    /// would produce duplicate ids and colliding form fields.
    /// </summary>
    [Parameter, EditorRequired]
    public int Index { get; set; } = 0;
    
    /// <summary>
    /// When false, the source select offers only the "custom" option.
    /// </summary>
    [Parameter, EditorRequired]
    public bool AllowRpaParameters { get; set; } = true;

    [Parameter, EditorRequired]
    public List<AccessGroupSelectListItem> RpaParametersSelectList { get; set; } = default!;
    
    [Parameter, EditorRequired]
    public string ControllerName { get; set; } = default!;
    
    [Parameter, EditorRequired]
    public string ParametersFormName { get; set; } = default!;
    
    public record ParameterPayload(WorkDefinitionParamViewModel ViewModel, int Index, List<AccessGroupSelectListItem> RpaParametersSelectList);
    
    /// <summary>
    /// Carries the same values as the component parameters except AllowRpaParameters. Because every
    /// property is required, an initializer must set all five.
    /// </summary>
    public record ParameterComponentViewModel
    {
        public required WorkDefinitionParamViewModel ParameterViewModel { get; init; }
        public required int Index { get; init; }
        public required List<AccessGroupSelectListItem> RpaParametersSelectList { get; init; }
        public required string ParametersFormName { get; init; }
        public required string ControllerName { get; init; }
    }
    
    /// <summary>
    /// Maps arguments onto the record by name, with dataDropdownValues becoming
    /// RpaParametersSelectList. The argument order differs from the record's, since index comes
    /// after controllerName, so callers must check positional calls.
    /// </summary>
    public static ParameterComponentViewModel Compose(
        WorkDefinitionParamViewModel parameter,
        List<AccessGroupSelectListItem> dataDropdownValues,
        string controllerName,
        int index,
        string parametersFormName)
    {
        return new ParameterComponentViewModel
        {
            ParameterViewModel = parameter,
            Index = index,
            ControllerName = controllerName,
            RpaParametersSelectList = dataDropdownValues,
            ParametersFormName =  parametersFormName,
        };
    }

    /// <summary>
    /// Sequence numbers are fixed literals that keep rising through the helpers: name cell 5–14,
    /// source cell 16–37, value cell 39–64, actions cell 66–80 and description 82–86, with
    /// separators at 15, 38, 65 and 81. Any new element needs its own unused constant so the render
    /// tree diffing stays stable.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "tr");
        builder.AddAttribute(1, "id", RowId);
        builder.AddAttribute(2, "class", "parameters-table__row");
        // Spreads attributes supplied by the base class onto the row element.
        builder.AddMultipleAttributes(3, SwapModeAttributes);
        builder.AddAttribute(4, ScopeId);

        RenderNameCell(builder);
        builder.AddMarkupContent(15, Separator);
        RenderSourceCell(builder);
        builder.AddMarkupContent(38, Separator);
        RenderValueCell(builder);
        builder.AddMarkupContent(65, Separator);
        RenderActionsCell(builder);
        builder.AddMarkupContent(81, "\r\n\r\n\t");
        // The hidden input sits directly inside the tr, outside any td.
        RenderDescriptionInput(builder);

        builder.CloseElement();
    }

    /// <summary>
    /// For example, Index 3 gives "rpaParameter3", which the hx-target and hx-include selectors
    /// below rely on.
    /// </summary>
    private string RowId => $"rpaParameter{Index}";

    /// <summary>
    /// For example, ControllerName "Home" and Index 2 give
    /// "/Home/UpdateParameter?parameterIndex=2".
    /// </summary>
    private string UpdateParameterUrl => $"/{ControllerName}/UpdateParameter?parameterIndex={Index}";

    /// <summary>
    /// For example, ParametersFormName "Parameters", Index 1 and "Name" give "Parameters[1].Name",
    /// the indexed form model binding uses for collection items.
    /// </summary>
    private string FieldName(string propertyName) => $"{ParametersFormName}[{Index}].{propertyName}";

    private void RenderNameCell(RenderTreeBuilder builder)
    {
        builder.OpenElement(5, "td");
        builder.AddAttribute(6, "class", "parameters-table__cell parameters-table__cell--parameter");
        // Shows the parameter description as a tooltip over the name cell.
        builder.AddAttribute(7, "title", ParameterViewModel.Description);
        builder.AddAttribute(8, ScopeId);

        builder.OpenComponent<TextInput>(9);
        builder.AddComponentParameter(10, "name", FieldName(nameof(WorkDefinitionParamViewModel.Name)));
        builder.AddComponentParameter(11, "type", "text");
        builder.AddComponentParameter(12, "value", ParameterViewModel.Name);
        builder.AddComponentParameter(13, "placeholder", Localizer["EnterPlaceholder"]);
        builder.AddComponentParameter(14, "Variant", TextInputVariant.Table);
        builder.CloseComponent();

        builder.CloseElement();
    }

    private void RenderSourceCell(RenderTreeBuilder builder)
    {
        builder.OpenElement(16, "td");
        builder.AddAttribute(17, "class", "parameters-table__cell parameters-table__cell--source");
        builder.AddAttribute(18, ScopeId);

        // The comparison is exact and case-sensitive. Any other Type, including null, marks the
        // "custom" option as selected.
        var isDataSelected = ParameterViewModel.Type == "data";

        builder.OpenComponent<Select>(19);
        builder.AddComponentParameter(20, "name", FieldName(nameof(WorkDefinitionParamViewModel.Type)));
        builder.AddComponentParameter(21, "id", $"sourceSelectList{Index}");
        builder.AddComponentParameter(22, "Variant", SelectVariant.Table);
        builder.AddComponentParameter(23, "hx-post", UpdateParameterUrl);
        // Including the closest row sends all of this row's fields together, so the server
        // receives name, type, value and description in one request.
        builder.AddComponentParameter(24, "hx-include", $"closest #{RowId}");
        builder.AddComponentParameter(25, "hx-target", $"#{RowId}");
        builder.AddComponentParameter(26, "hx-swap", "outerHTML");
        builder.AddAttribute(27, "ChildContent", (RenderFragment)(options =>
        {
            if (AllowRpaParameters)
            {
                options.OpenElement(28, "option");
                options.AddAttribute(29, "value", "data");
                // Blazor omits a boolean attribute whose value is false, so only the matching
                // option gets "selected".
                options.AddAttribute(30, "selected", isDataSelected);
                options.AddAttribute(31, ScopeId);
                options.AddContent(32, (string)Localizer["DataComboItem"]);
                options.CloseElement();
            }

            options.OpenElement(33, "option");
            options.AddAttribute(34, "value", "custom");
            options.AddAttribute(35, "selected", !isDataSelected);
            options.AddAttribute(36, ScopeId);
            options.AddContent(37, (string)Localizer["ValueComboItem"]);
            options.CloseElement();
        }));
        builder.CloseComponent();

        builder.CloseElement();
    }

    private void RenderValueCell(RenderTreeBuilder builder)
    {
        builder.OpenElement(39, "td");
        builder.AddAttribute(40, "class", "parameters-table__cell parameters-table__cell--value");
        builder.AddAttribute(41, ScopeId);

        // A Type that is neither "data" nor "custom" leaves the value cell empty. The source
        // select would still show "custom" for such a Type.
        switch (ParameterViewModel.Type)
        {
            case "data":
                builder.OpenComponent<Select>(42);
                builder.AddComponentParameter(43, "name", FieldName(nameof(WorkDefinitionParamViewModel.RpaParameterId)));
                builder.AddComponentParameter(44, "id", "parameterId" + Index);
                builder.AddComponentParameter(45, "Variant", SelectVariant.Table);
                // Exposes the row index on the element alongside the id.
                builder.AddComponentParameter(46, "data-selectrow", Index);
                builder.AddComponentParameter(47, "hx-post", UpdateParameterUrl);
                builder.AddComponentParameter(48, "hx-include", $"closest #{RowId}");
                builder.AddComponentParameter(49, "hx-target", $"#{RowId}");
                builder.AddComponentParameter(50, "hx-swap", "outerHTML");
                builder.AddAttribute(51, "ChildContent", (RenderFragment)(options =>
                {
                    foreach (var item in RpaParametersSelectList)
                    {
                        // Item values that do not parse as a long are never selected. If no item
                        // matches, none is marked and the browser shows the first option.
                        var isSelected = long.TryParse(item.Value, out var parameterId)
                                         && parameterId == ParameterViewModel.RpaParameterId;

                        options.OpenElement(52, "option");
                        options.AddAttribute(53, "value", item.Value);
                        // Exposes each item's AccessGroups on its option element.
                        options.AddAttribute(54, "data-access-groups", item.AccessGroups);
                        options.AddAttribute(55, "selected", isSelected);
                        options.AddAttribute(56, ScopeId);
                        options.AddContent(57, item.Text);
                        options.CloseElement();
                    }
                }));
                builder.CloseComponent();
                break;
            case "custom":
                builder.OpenComponent<TextInput>(58);
                builder.AddComponentParameter(59, "name", FieldName(nameof(WorkDefinitionParamViewModel.ParameterValue)));
                builder.AddComponentParameter(60, "id", "parameterValue" + Index);
                // Exposes the row index on the text input, matching data-selectrow on the data
                // select.
                builder.AddComponentParameter(61, "data-inputrow", Index);
                builder.AddComponentParameter(62, "value", ParameterViewModel.ParameterValue);
                builder.AddComponentParameter(63, "placeholder", Localizer["EnterPlaceholder"]);
                builder.AddComponentParameter(64, "Variant", TextInputVariant.Table);
                builder.CloseComponent();
                break;
        }

        builder.CloseElement();
    }

    private void RenderActionsCell(RenderTreeBuilder builder)
    {
        builder.OpenElement(66, "td");
        builder.AddAttribute(67, "class", "parameters-table__cell parameters-table__cell--actions");
        builder.AddAttribute(68, ScopeId);

        builder.OpenElement(69, "button");
        builder.AddAttribute(70, "type", "button");
        builder.AddAttribute(71, "class", "parameters-table__delete-btn");
        // The response replaces the element with id parametersFieldSet, which this row does not
        // render and which must exist around it. So a delete re-renders the whole set rather than
        // just removing this row.
        builder.AddAttribute(72, "hx-post", $"/{ControllerName}/RemoveParameterRow?parameterIndex={Index}");
        builder.AddAttribute(73, "hx-target", "#parametersFieldSet");
        builder.AddAttribute(74, "hx-swap", "outerHTML");
        builder.AddAttribute(75, ScopeId);

        builder.OpenElement(76, "img");
        // AddAutoVersion appends a content-based version query string, so browsers fetch the icon
        // again when the file changes.
        builder.AddAttribute(77, "src", FileVersionProvider.AddAutoVersion("/Images/WorkDefinitions/Close.svg"));
        builder.AddAttribute(78, "alt", (string)Localizer["Delete"]);
        builder.AddAttribute(79, "class", "parameters-table__delete-icon");
        builder.AddAttribute(80, ScopeId);
        builder.CloseElement();

        // Closes the button and then the actions cell.
        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderDescriptionInput(RenderTreeBuilder builder)
    {
        // Description has no visible editor, only the tooltip on the name cell, so this hidden
        // field keeps it in every post of the row.
        builder.OpenElement(82, "input");
        builder.AddAttribute(83, "name", FieldName(nameof(WorkDefinitionParamViewModel.Description)));
        builder.AddAttribute(84, "type", "hidden");
        builder.AddAttribute(85, "value", ParameterViewModel.Description);
        builder.AddAttribute(86, ScopeId);
        builder.CloseElement();
    }
}
