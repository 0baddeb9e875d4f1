/*
 * Renders a read-only table of work-definition parameters inside a labelled form field, with one
 * row per entry in ParamsList and columns for name, source and value. A row's source and value
 * depend on the parameter Type. Entries typed custom show their own value. All other entries show
 * the text of the RPA select-list item whose Value matches the parameter's RpaParameterId. The
 * header and cell markup come from two static helpers that each open a render region, which keeps
 * their inner sequence numbers separate from the caller's.
 */
using Master.Pages.Common.Elements;
using Master.ViewModels.WorkDefinitions;
using Master.ViewModels.Utils;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Master.Shared;

namespace Master.Pages.WorkDefinitions.Components
{
    public class ParametersTableReadOnly : ComponentBase
    {
        [Inject]
        private IStringLocalizer<SharedResource> Localizer { get; set; }
        
        [Inject]
        private IFileVersionProvider FileVersionProvider { get; set; }

        [Parameter, EditorRequired]
        public List<WorkDefinitionParamViewModel> ParamsList { get; set; } = [];
        [Parameter, EditorRequired]
        public List<AccessGroupSelectListItem> RpaParameterSelectList { get; set; } = [];

        [Parameter, EditorRequired]
        public bool AllowProjectParametersLoading { get; set; } = true;
        [Parameter, EditorRequired]
        public bool AllowRpaParameters { get; set; } = true;
        [Parameter, EditorRequired]
        public string ControllerName { get; set; }
        [Parameter, EditorRequired]
        public string ParametersFormName { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "fieldset");
            builder.AddAttribute(1, "id", "parametersFieldSet");
            builder.OpenComponent<FormField>(2);
            builder.AddComponentParameter(3, "Label", (string)Localizer["WorkDefinitionParams"]);
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(tableBuilder =>
            {
                tableBuilder.OpenElement(5, "table");
                tableBuilder.AddAttribute(6, "class", "parameters-table");

                tableBuilder.OpenElement(7, "thead");
                tableBuilder.AddAttribute(8, "class", "parameters-table__header");
                tableBuilder.OpenElement(9, "tr");
                AddHeaderCell(tableBuilder, 10, "parameter", Localizer["ScriptParameter_header"]);
                AddHeaderCell(tableBuilder, 11, "source", Localizer["Source_header"]);
                AddHeaderCell(tableBuilder, 12, "value", Localizer["DataKeyOrValue_header"]);
                tableBuilder.CloseElement();
                tableBuilder.CloseElement();

                tableBuilder.OpenElement(13, "tbody");
                tableBuilder.AddAttribute(14, "class", "parameters-table__body");
                // Every row reuses sequences 15 to 26. No keys are set, so rows are matched by
                // position between renders, and reordering ParamsList updates the cells in place.
                foreach (var param in ParamsList)
                {
                    tableBuilder.OpenElement(15, "tr");
                    tableBuilder.AddAttribute(16, "class", "parameters-table__row");

                    tableBuilder.OpenElement(17, "td");
                    tableBuilder.AddAttribute(18, "class", "parameters-table__cell parameters-table__cell--parameter");
                    // The parameter's description becomes the title attribute of the name cell,
                    // which browsers show as a tooltip.
                    tableBuilder.AddAttribute(19, "title", param.Description);
                    AddCellText(tableBuilder, 20, param.Name);
                    tableBuilder.CloseElement();

                    tableBuilder.OpenElement(21, "td");
                    tableBuilder.AddAttribute(22, "class", "parameters-table__cell parameters-table__cell--source");
                    // The comparison with custom is exact and case-sensitive. Any other Type,
                    // including null, shows the DataComboItem text.
                    AddCellText(tableBuilder, 23, param.Type == "custom" ? Localizer["ValueComboItem"] : Localizer["DataComboItem"]);
                    tableBuilder.CloseElement();

                    tableBuilder.OpenElement(24, "td");
                    tableBuilder.AddAttribute(25, "class", "parameters-table__cell parameters-table__cell--value");
                    AddCellText(tableBuilder, 26, GetParameterValue(param));
                    tableBuilder.CloseElement();

                    tableBuilder.CloseElement();
                }
                tableBuilder.CloseElement();

                tableBuilder.CloseElement();
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }

        private static void AddHeaderCell(RenderTreeBuilder builder, int sequence, string modifier, string text)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "th");
            // The modifier becomes a suffix on the class, so passing value gives
            // parameters-table__header-cell--value.
            builder.AddAttribute(1, "class", $"parameters-table__header-cell parameters-table__header-cell--{modifier}");
            builder.OpenElement(2, "span");
            builder.AddAttribute(3, "class", "parameters-table__header-content");
            builder.AddContent(4, text);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        private static void AddCellText(RenderTreeBuilder builder, int sequence, string text)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "span");
            builder.AddAttribute(1, "class", "parameters-table__cell-text");
            builder.AddContent(2, text);
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Falls back to - when a custom value is null, when a non-custom parameter has no
        /// RpaParameterId, or when no list item matches the id.
        /// </summary>
        private string GetParameterValue(WorkDefinitionParamViewModel param)
        {
            if (param.Type == "custom")
            {
                // Only null falls back to -; an empty string is returned as it is.
                return param.ParameterValue ?? "-";
            }
            else if (param.RpaParameterId.HasValue)
            {
                // The id is formatted by string interpolation, so RpaParameterId 42 becomes 42 and
                // matches an item whose Value is 42, returning that item's Text. Case is ignored,
                // which matters for ids whose text has letters. If several items share a Value,
                // the first match wins.
                var rpaParam = RpaParameterSelectList.FirstOrDefault(p =>
                    string.Equals(p.Value, $"{param.RpaParameterId}", StringComparison.InvariantCultureIgnoreCase));

                if (rpaParam != null)
                {
                    return rpaParam.Text;
                }
            }
            return "-";
        }
    }
}
