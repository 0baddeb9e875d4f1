/*
 * Renders a table-settings dialog with raw render-tree calls: a trigger link with an icon, then a
 * modal whose body holds a column table with an empty tbody, optional sections and a footer of
 * four buttons. BuildRenderTree lays out the frame and calls BuildSuccessIndicator and
 * BuildAutoRefresh only when ControllerName is "WorkDefinitions" or AllowsAutoRefresh is true.
 * Each small Add helper emits one element or component from a base sequence number and also uses
 * the next few numbers, so callers leave gaps between their own numbers. Every element gets the
 * CssScope attribute so scoped styles match, and all visible text comes from the injected
 * localizer by resource key.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.Extensions.Localization;
using EVVIVIO.Master.Common.Models.Enums;
using Master.HtmlHelpers;
using Master.Pages.Common.Elements;
using Master.Shared;
using System;
using System.Linq;

namespace Master.Pages.Common.TableHeaderSettingsPanel
{
    public class TableHeaderSettingsPanel : ComponentBase
    {
        /// <summary>
        /// Attribute name that scoped CSS matches on; the prebuilt markup strings below spell the
        /// same value inline, so a change here must be repeated in them.
        /// </summary>
        private const string CssScope = "b-u2rrdgqjnk";
        private const string WorkDefinitionsController = "WorkDefinitions";
        /// <summary>
        /// Period that is listed first in the select and is chosen when SuccessPeriod is null.
        /// </summary>
        private const PeriodExt DefaultSuccessPeriod = PeriodExt.Month;

        [Parameter]
        public string ControllerName { get; set; }

        [Parameter]
        public PeriodExt? SuccessPeriod { get; set; }

        [Parameter]
        public bool AllowsAutoRefresh { get; set; }

        [Inject]
        private IStringLocalizer<SharedResource> Localizer { get; set; }

        [Inject]
        private IFileVersionProvider FileVersionProvider { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are fixed per source position and rise through the whole tree,
            // continuing into BuildSuccessIndicator (71–116) and BuildAutoRefresh (117–151); new
            // markup needs numbers that stay unique and in source order so renders diff correctly.
            builder.OpenElement(0, "a");
            builder.AddAttribute(1, "id", "tableSettingsShowBtn");
            builder.AddAttribute(2, "class", "table-settings-panel__trigger");
            builder.AddAttribute(3, "title", Text("TableSettings_ShowSettingsPanel"));
            builder.AddAttribute(4, CssScope);
            // AddIcon uses sequences 5 to 9, which is why the next call starts at 10.
            AddIcon(builder, 5, "/Images/settings-icon.svg", "table-settings-panel__trigger-icon");
            builder.CloseElement();
            builder.AddMarkupContent(10, "\n\n");

            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "modal fade");
            builder.AddAttribute(13, "id", "settingsSetsModal");
            builder.AddAttribute(14, "tabindex", "-1");
            // Bootstrap modal attributes: tabindex -1 makes the dialog focusable only from script,
            // and data-backdrop false shows it without a backdrop.
            builder.AddAttribute(15, "data-backdrop", "false");
            builder.AddAttribute(16, CssScope);

            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "modal-dialog table-settings-panel");
            builder.AddAttribute(19, CssScope);

            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "modal-content table-settings-panel__content");
            builder.AddAttribute(22, CssScope);

            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "table-settings-panel__header");
            builder.AddAttribute(25, CssScope);
            // AddTextElement uses 26 to 29, so the markup after it takes 30.
            AddTextElement(builder, 26, "h3", "table-settings-panel__title", "TableSettings_Header");
            // Prebuilt markup must carry the scope attribute literally, because CssScope is
            // otherwise added only through AddAttribute calls.
            builder.AddMarkupContent(30, "\n                <button id=\"tableSettingsCloseBtn\" type=\"button\" class=\"btn-close\" data-dismiss=\"modal\" aria-label=\"Close\" b-u2rrdgqjnk></button>");
            builder.CloseElement();
            builder.AddMarkupContent(31, "\n\n            ");

            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "table-settings-panel__body");
            builder.AddAttribute(34, CssScope);
            // The hidden input is rendered with no value; nothing in this component fills it.
            builder.AddMarkupContent(35, "<input id=\"tableSettingsId\" type=\"hidden\" b-u2rrdgqjnk>\n\n                ");

            builder.OpenElement(36, "table");
            builder.AddAttribute(37, "class", "table-settings-panel__table");
            builder.AddAttribute(38, CssScope);
            builder.OpenElement(39, "thead");
            builder.AddAttribute(40, CssScope);
            builder.OpenElement(41, "tr");
            builder.AddAttribute(42, CssScope);
            AddTextElement(builder, 43, "th", "table-settings-panel__th table-settings-panel__th--name", "TableSettings_ColumnName");
            builder.AddMarkupContent(47, "\n                        ");
            AddTextElement(builder, 48, "th", "table-settings-panel__th table-settings-panel__th--center", "TableSettings_ColumnVisibility");
            builder.AddMarkupContent(52, "\n                        ");
            AddTextElement(builder, 53, "th", "table-settings-panel__th table-settings-panel__th--center", "TableSettings_ColumnOrder");
            builder.AddMarkupContent(57, "\n                        ");
            AddTextElement(builder, 58, "th", "table-settings-panel__th table-settings-panel__th--center", "TableSettings_ColumnShowFastFilter");
            builder.CloseElement();
            builder.CloseElement();
            // The tbody is rendered empty, with an id to locate it; this component adds no column
            // rows.
            builder.AddMarkupContent(62, "\n                    <tbody id=\"settingsColumns\" b-u2rrdgqjnk></tbody>");
            builder.CloseElement();

            // String equality is ordinal and case-sensitive, so a null or differently cased
            // ControllerName hides the default-queue checkbox.
            if (ControllerName == WorkDefinitionsController)
            {
                builder.OpenElement(63, "div");
                builder.AddAttribute(64, "class", "table-settings-panel__default-queue");
                builder.AddAttribute(65, CssScope);
                builder.AddMarkupContent(66, "<label class=\"checkbox table-settings-panel__default-queue-label\" b-u2rrdgqjnk><input type=\"checkbox\" id=\"tableSettingsShowDefaultOnly\" b-u2rrdgqjnk>\n                            <span b-u2rrdgqjnk></span></label>\n                        ");
                AddTextElement(builder, 67, "span", "table-settings-panel__default-queue-text", "OnlyWithDefaultQueue");
                builder.CloseElement();
            }

            // Repeats the check above; for WorkDefinitions the checkbox and then the success
            // indicator both render.
            if (ControllerName == WorkDefinitionsController)
            {
                BuildSuccessIndicator(builder);
            }

            // The auto-refresh section does not depend on the controller and can appear together
            // with the WorkDefinitions sections.
            if (AllowsAutoRefresh)
            {
                BuildAutoRefresh(builder);
            }

            builder.CloseElement();
            builder.AddMarkupContent(152, "\n\n            ");

            builder.OpenElement(153, "div");
            builder.AddAttribute(154, "class", "table-settings-panel__footer");
            builder.AddAttribute(155, CssScope);
            // Each AddButton call spans five sequence numbers, here 156 to 160, hence the markup
            // after it at 161.
            AddButton(builder, 156, "tableSettingsApplyBtn", ButtonVariant.Primary, "Save_Button");
            builder.AddMarkupContent(161, "\n                ");
            AddButton(builder, 162, "tableSettingsCancelBtn", ButtonVariant.Secondary, "TableSettings_CancelBtn");
            builder.AddMarkupContent(167, "\n                <div class=\"table-settings-panel__footer-spacer\" b-u2rrdgqjnk></div>\n                ");
            AddButton(builder, 168, "tableSettingsResetColumnsWidthBtn", ButtonVariant.Ghost, "TableSettings_ResetColumnsWidth");
            builder.AddMarkupContent(173, "\n                ");
            AddButton(builder, 174, "tableSettingsResetBtn", ButtonVariant.Ghost, "TableSettings_ResetSettings");
            builder.CloseElement();

            // Closes the content, dialog and modal divs, in that order.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Uses sequences 71–116, just after the 67–70 span of the default-queue text and before
        /// BuildAutoRefresh starts at 117.
        /// </summary>
        private void BuildSuccessIndicator(RenderTreeBuilder builder)
        {
            builder.OpenElement(71, "div");
            builder.AddAttribute(72, "class", "settings-success-indicator-container");
            builder.AddAttribute(73, CssScope);

            builder.OpenElement(74, "div");
            builder.AddAttribute(75, "class", "settings-success-indicator-title-container");
            builder.AddAttribute(76, CssScope);
            AddTextElement(builder, 77, "span", "settings-success-indicator-title", "SuccessIndicator");
            builder.AddMarkupContent(81, "\n                            ");
            builder.OpenElement(82, "a");
            builder.AddAttribute(83, "class", "infolink");
            builder.AddAttribute(84, "target", "_blank");
            // The anchor has a class and a link target but no text content.
            builder.AddAttribute(85, "href", UserHintHelper.GetKnowledgeBasePageUrl("tasks"));
            builder.AddAttribute(86, CssScope);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(87, "\n\n                        ");

            builder.OpenElement(88, "div");
            builder.AddAttribute(89, "class", "settings-success-indicator-dropdown-container");
            builder.AddAttribute(90, CssScope);
            AddTextElement(builder, 91, "span", "settings-success-indicator-period-title", "SuccessIndicatorPeriod");
            builder.AddMarkupContent(95, "\n\n                            ");

            builder.OpenElement(96, "select");
            builder.AddAttribute(97, "id", "tableSettingsSuccessIndicatorPeriodSelect");
            builder.AddAttribute(98, CssScope);
            // The default option always comes first and is selected when SuccessPeriod is null or
            // Month; with any other value it stays unselected and the matching option in the loop
            // is selected instead.
            AddPeriodOption(builder, 99, DefaultSuccessPeriod, SuccessPeriod == null || SuccessPeriod == DefaultSuccessPeriod);
            // Enum.GetValues lists members in ascending underlying-value order, and Except drops
            // the default and yields each remaining value once, so Month never appears twice.
            foreach (var period in Enum.GetValues<PeriodExt>().Except(new[] { DefaultSuccessPeriod }))
            {
                // Every loop option reuses sequences 108 to 112; Blazor allows this inside a loop
                // because each iteration emits frames of the same shape.
                AddPeriodOption(builder, 108, period, SuccessPeriod == period);
            }
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        private void BuildAutoRefresh(RenderTreeBuilder builder)
        {
            builder.OpenElement(117, "div");
            builder.AddAttribute(118, "class", "table-settings-panel__auto-refresh");
            builder.AddAttribute(119, CssScope);

            builder.OpenElement(120, "div");
            builder.AddAttribute(121, "class", "table-settings-panel__auto-refresh-row");
            builder.AddAttribute(122, CssScope);
            AddIcon(builder, 123, "/Images/autorefresh_on.svg", "table-settings-panel__auto-refresh-icon");
            builder.AddMarkupContent(128, "\n                            ");
            AddTextElement(builder, 129, "span", "table-settings-panel__auto-refresh-label", "TableSettings_AutoRefreshSettings");
            builder.AddMarkupContent(133, "\n                            ");
            // Value, Min and Step are passed as strings and id as a component parameter, so how
            // they are applied depends on NumericInput.
            builder.OpenComponent<NumericInput>(134);
            builder.AddComponentParameter(135, "Value", "0");
            builder.AddComponentParameter(136, "Min", "0");
            builder.AddComponentParameter(137, "Step", "1");
            builder.AddComponentParameter(138, "Clearable", true);
            builder.AddComponentParameter(139, "Class", "table-settings-panel__auto-refresh-input");
            builder.AddComponentParameter(140, "id", "tableSettingsAutoRefreshInput");
            builder.CloseComponent();
            builder.CloseElement();

            builder.AddMarkupContent(141, "\n                        ");
            AddTextElement(builder, 142, "span", "table-settings-panel__auto-refresh-comment", "TableSettings_AutoRefreshSettingsComment");
            builder.AddMarkupContent(146, "\n                        ");
            // The validation-error span is rendered whenever this section is; nothing here hides
            // or shows it depending on the input.
            builder.OpenElement(147, "span");
            builder.AddAttribute(148, "id", "tableSettingsAutoRefreshValidationError");
            builder.AddAttribute(149, "class", "table-settings-panel__auto-refresh-error");
            builder.AddAttribute(150, CssScope);
            builder.AddContent(151, Text("TableSettings_AutoRefreshSettingsValidationError"));
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// The localizer returns a LocalizedString, which converts implicitly to its string value.
        /// </summary>
        private string Text(string key) => Localizer[key];

        /// <summary>
        /// Emits the tag with its class, the scope attribute and localized text, using sequence
        /// through sequence+3.
        /// </summary>
        private void AddTextElement(RenderTreeBuilder builder, int sequence, string tag, string cssClass, string key)
        {
            builder.OpenElement(sequence, tag);
            builder.AddAttribute(sequence + 1, "class", cssClass);
            builder.AddAttribute(sequence + 2, CssScope);
            builder.AddContent(sequence + 3, Text(key));
            builder.CloseElement();
        }

        private void AddIcon(RenderTreeBuilder builder, int sequence, string path, string cssClass)
        {
            builder.OpenElement(sequence, "img");
            // AddAutoVersion appends a content-hash query string to the path, so browsers fetch
            // the icon again after the file changes.
            builder.AddAttribute(sequence + 1, "src", FileVersionProvider.AddAutoVersion(path));
            // The name-only overload emits alt without a value, which gives the image empty
            // alternative text.
            builder.AddAttribute(sequence + 2, "alt");
            builder.AddAttribute(sequence + 3, "class", cssClass);
            builder.AddAttribute(sequence + 4, CssScope);
            builder.CloseElement();
        }

        private void AddPeriodOption(RenderTreeBuilder builder, int sequence, PeriodExt period, bool selected)
        {
            builder.OpenElement(sequence, "option");
            // The option value is the enum's integer, not its name.
            builder.AddAttribute(sequence + 1, "value", (int)period);
            // Blazor leaves out a boolean attribute whose value is false, so only the chosen
            // option carries selected.
            builder.AddAttribute(sequence + 2, "selected", selected);
            builder.AddAttribute(sequence + 3, CssScope);
            // The enum member name doubles as the resource key for the option label.
            builder.AddContent(sequence + 4, Text(period.ToString()));
            builder.CloseElement();
        }

        private void AddButton(RenderTreeBuilder builder, int sequence, string id, ButtonVariant variant, string key)
        {
            builder.OpenComponent<Button>(sequence);
            builder.AddComponentParameter(sequence + 1, "id", id);
            builder.AddComponentParameter(sequence + 2, "Variant", variant);
            // The fragment builds its own frame list, so sequence+4 inside it does not clash with
            // the outer numbers; the lambda captures sequence and key from this call.
            builder.AddAttribute(sequence + 3, "ChildContent", (RenderFragment)(content => content.AddContent(sequence + 4, Text(key))));
            builder.CloseComponent();
        }
    }
}
