/*
 * Builds an editor for work-definition parameters as a hand-written Blazor render tree. It renders
 * a fieldset holding a labelled FormField, whose content is a hidden source dropdown, a table with
 * one Parameter component per entry, and htmx buttons that post to the controller. The static
 * Compose method prepares the data on the server: it turns the available parameters into dropdown
 * items once and hydrates each current parameter against them. Both buttons swap out the outer
 * HTML of the fieldset with id "parametersFieldSet".
 */
using Master.Services;
using Master.Services.Extensions;
using Master.Services.Htmx;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Master.Pages.Common.Elements;
using Master.Shared;
using Master.ViewModels.Utils;
using Master.ViewModels.WorkDefinitions;

namespace Master.Pages.WorkDefinitions.Components;

public class ParametersTable : ComponentBase
{
    /// <summary>
    /// Each element gets this as a valueless attribute so that scoped CSS selectors match markup
    /// built by hand. Any element added here needs it too, and raw markup must contain it as text.
    /// </summary>
    private const string CssScope = "b-exe7cx2022";

    [Inject]
    IStringLocalizer<SharedResource> Localizer { get; set; } = null!;

    [Inject]
    Microsoft.AspNetCore.Mvc.ViewFeatures.IFileVersionProvider FileVersionProvider { get; set; } = null!;

    [Parameter, EditorRequired]
    public string ControllerName { get; set; } = null!;

    [Parameter, EditorRequired]
    public string ParametersFormName { get; set; } = null!;

    /// <summary>
    /// Defaults to an empty list, so an unset value renders an empty tbody instead of failing in
    /// the row loop.
    /// </summary>
    [Parameter, EditorRequired]
    public List<WorkDefinitionParamViewModel> ParamsList { get; set; } = [];

    [Parameter, EditorRequired]
    public List<AccessGroupSelectListItem> RpaParameterSelectList { get; set; } = [];

    [Parameter, EditorRequired]
    public bool AllowProjectParametersLoading { get; set; } = true;

    [Parameter, EditorRequired]
    public bool AllowRpaParameters { get; set; } = true;

    /// <summary>
    /// Call this when populating the form — builds dropdown data and hydrates values.
    /// </summary>
    public static ParametersTableViewModel Compose(ParameterTableData data, List<WorkDefinitionParamViewModel> currentParams, string controllerName, string parametersFormName, bool allowProjectParametersLoading = true)
    {
        // The dropdown list is built once. The same list is passed to every parameter's hydration
        // and returned in the model, so rows and dropdowns work from one set of items.
        List<AccessGroupSelectListItem> rpaParamSelectListItems = data.AvailableParameters.ToDropdownValues();
        // Each parameter is hydrated against the dropdown items and data.HydratedValues. The
        // result is a new list in the same order as currentParams.
        List<WorkDefinitionParamViewModel> hydratedParams = currentParams.Select(p => p.ToHydrated(rpaParamSelectListItems, data.HydratedValues)).ToList();

        return new ParametersTableViewModel
        {
            ParamsList = hydratedParams,
            RpaParameterSelectList = rpaParamSelectListItems,
            ControllerName = controllerName,
            ParametersFormName = parametersFormName,
            AllowProjectParametersLoading = allowProjectParametersLoading
        };
    }

    /// <summary>
    /// The fieldset id is the htmx target of both buttons. A server response swapped in with
    /// outerHTML must carry this id again, or later clicks find no target.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "fieldset");
        builder.AddAttribute(1, "id", "parametersFieldSet");
        builder.AddAttribute(2, CssScope);

        builder.OpenComponent<FormField>(3);
        builder.AddComponentParameter(4, "Label", Localizer["WorkDefinitionParams"].Value);
        // The method group is passed as a RenderFragment, so BuildFieldContent runs in the
        // FormField's own builder. That is why its sequence numbers start again at 0.
        builder.AddComponentParameter(5, "ChildContent", (RenderFragment)BuildFieldContent);
        builder.CloseComponent();

        builder.CloseElement();
    }

    private void BuildFieldContent(RenderTreeBuilder builder)
    {
        // Hidden template for the source dropdown of each parameter row
        builder.OpenElement(0, "select");
        // Only the id, the "form-control" class and the two option values, "custom" and "data",
        // are defined here; the element stays hidden through its inline style.
        builder.AddAttribute(1, "id", "sourceSelectList");
        builder.AddAttribute(2, "class", "form-control");
        builder.AddAttribute(3, "style", "display: none;");
        builder.AddAttribute(4, CssScope);

        builder.OpenElement(5, "option");
        builder.AddAttribute(6, "value", "custom");
        builder.AddAttribute(7, CssScope);
        builder.AddContent(8, Localizer["ValueComboItem"].Value);
        builder.CloseElement();

        builder.OpenElement(9, "option");
        builder.AddAttribute(10, "value", "data");
        builder.AddAttribute(11, CssScope);
        builder.AddContent(12, Localizer["DataComboItem"].Value);
        builder.CloseElement();

        builder.CloseElement();

        builder.OpenElement(13, "table");
        builder.AddAttribute(14, "id", "dataTable");
        builder.AddAttribute(15, "class", "parameters-table");
        builder.AddAttribute(16, CssScope);

        builder.OpenElement(17, "thead");
        builder.AddAttribute(18, "class", "parameters-table__header");
        builder.AddAttribute(19, CssScope);
        builder.OpenElement(20, "tr");
        builder.AddAttribute(21, CssScope);

        builder.OpenElement(22, "th");
        builder.AddAttribute(23, "class", "parameters-table__header-cell parameters-table__header-cell--parameter");
        builder.AddAttribute(24, CssScope);
        builder.OpenElement(25, "span");
        builder.AddAttribute(26, "class", "parameters-table__header-content");
        builder.AddAttribute(27, CssScope);
        builder.AddContent(28, Localizer["ScriptParameter_header"].Value);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(29, "th");
        builder.AddAttribute(30, "class", "parameters-table__header-cell parameters-table__header-cell--source");
        builder.AddAttribute(31, CssScope);
        builder.OpenElement(32, "span");
        builder.AddAttribute(33, "class", "parameters-table__header-content");
        builder.AddAttribute(34, CssScope);
        builder.AddContent(35, Localizer["Source_header"].Value);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(36, "th");
        builder.AddAttribute(37, "class", "parameters-table__header-cell parameters-table__header-cell--value");
        builder.AddAttribute(38, CssScope);
        builder.OpenElement(39, "span");
        builder.AddAttribute(40, "class", "parameters-table__header-content");
        builder.AddAttribute(41, CssScope);
        builder.AddContent(42, Localizer["DataKeyOrValue_header"].Value);
        builder.CloseElement();
        builder.CloseElement();

        // This actions header cell is raw markup, so the scope attribute is concatenated into the
        // string instead of being added with AddAttribute.
        builder.AddMarkupContent(43, "<th class=\"parameters-table__header-cell parameters-table__cell--actions\" " + CssScope + "></th>");

        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(44, "tbody");
        // AddParameterRow's hx-include selects this tbody by its id, so renaming it stops current
        // row inputs from being sent.
        builder.AddAttribute(45, "id", "wdParametersList");
        builder.AddAttribute(46, "class", "parameters-table__body");
        builder.AddAttribute(47, CssScope);
        // Sequence numbers 48 to 54 repeat on each pass. No key is set, so Blazor matches rows by
        // position when the list changes.
        for (int index = 0; index < ParamsList.Count; index++)
        {
            builder.OpenComponent<Parameter>(48);
            builder.AddComponentParameter(49, "ParameterViewModel", ParamsList[index]);
            // The zero-based position is passed on; for three parameters the rows get Index 0, 1
            // and 2.
            builder.AddComponentParameter(50, "Index", index);
            builder.AddComponentParameter(51, "RpaParametersSelectList", RpaParameterSelectList);
            builder.AddComponentParameter(52, "ControllerName", ControllerName);
            builder.AddComponentParameter(53, "AllowRpaParameters", AllowRpaParameters);
            builder.AddComponentParameter(54, "ParametersFormName", ParametersFormName);
            builder.CloseComponent();
        }
        builder.CloseElement();

        builder.CloseElement();

        builder.OpenElement(55, "div");
        builder.AddAttribute(56, "class", "parameters-table__actions");
        builder.AddAttribute(57, CssScope);

        builder.OpenComponent<Button>(58);
        builder.AddComponentParameter(59, "Class", "parameters-table__add-btn");
        builder.AddComponentParameter(60, "IconCenter", "/Images/WorkDefinitions/Plus.svg");
        builder.AddComponentParameter(61, "Variant", ButtonVariant.Filled);
        // For ControllerName "WorkDefinitions" this posts to "/WorkDefinitions/AddParameterRow".
        // hx-include sends the inputs inside the current rows, so the values already entered reach
        // the server along with the request for a new row.
        builder.AddComponentParameter(62, "hx-post", "/" + ControllerName + "/AddParameterRow");
        builder.AddComponentParameter(63, "hx-include", "#wdParametersList");
        builder.AddComponentParameter(64, "hx-target", "#parametersFieldSet");
        builder.AddComponentParameter(65, "hx-swap", "outerHTML");
        builder.CloseComponent();

        // The load button is rendered only when this flag is true. Its request sets no hx-include,
        // so row inputs are not part of its post.
        if (AllowProjectParametersLoading)
        {
            builder.OpenComponent<Button>(66);
            builder.AddComponentParameter(67, "Variant", ButtonVariant.Secondary);
            builder.AddComponentParameter(68, "Class", "btn btn-secondary");
            builder.AddComponentParameter(69, "id", "LoadProjectParameters");
            builder.AddComponentParameter(70, "hx-post", "/" + ControllerName + "/LoadProjectParameters");
            builder.AddComponentParameter(71, "hx-target", "#parametersFieldSet");
            builder.AddComponentParameter(72, "hx-swap", "outerHTML");
            // The lambda builds into its own builder, so sequence 74 does not clash with the
            // numbers used in the enclosing method.
            builder.AddComponentParameter(73, "ChildContent", (RenderFragment)(content =>
                content.AddContent(74, Localizer["LoadProjectParameters_button"].Value)));
            builder.CloseComponent();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Holds what Compose returns. The two lists are init-only, while the string and flag
    /// properties can still be reassigned after creation.
    /// </summary>
    public record ParametersTableViewModel
    {
        public required List<WorkDefinitionParamViewModel> ParamsList { get; init; }

        public required List<AccessGroupSelectListItem> RpaParameterSelectList { get; init; }

        public required string ControllerName { get; set; }

        public required string ParametersFormName { get; set; }

        public required bool AllowProjectParametersLoading { get; set; } = true;
    }
}
