/*
 * Renders a table-settings trigger link and a Bootstrap-style modal, building the render tree by
 * hand with fixed sequence numbers. The modal has a header, a column-settings table whose tbody is
 * emitted empty, two optional WorkDefinitions-only sections (a default-queue checkbox and a
 * success-indicator period select), an optional auto-refresh block and a footer of four buttons.
 * Parameters only switch sections on and choose the selected period. No event handlers are
 * attached here; the controls carry fixed element ids instead.
 */
using Master.HtmlHelpers;
using Master.Pages.Common.Elements;
using Master.Shared;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using EVVIVIO.Master.Common.Models.Enums;

namespace Master.Pages.Common.TableHeaderSettingsPanel;

public class TableHeaderSettingsPanel : ComponentBase
{
    /// <summary>
    /// Scope attribute added to every element so that the component's scoped CSS matches them; the
    /// literal markup strings below repeat the same value inline, so a change here must be made
    /// there too.
    /// </summary>
    private const string CssScope = "b-a7k0nc59tc";

    /// <summary>
    /// Compared by exact, case-sensitive string match; only "WorkDefinitions" adds the
    /// default-queue and success-indicator sections, and null adds neither.
    /// </summary>
    [Parameter] public string? ControllerName { get; set; }

    /// <summary>
    /// Selected option of the period select; null is treated the same as Month.
    /// </summary>
    [Parameter] public PeriodExt? SuccessPeriod { get; set; }

    /// <summary>
    /// When false, the whole auto-refresh block is left out of the markup.
    /// </summary>
    [Parameter] public bool AllowsAutoRefresh { get; set; }

    [Inject] private IStringLocalizer<SharedResource> Localizer { get; set; } = default!;

    [Inject] private IFileVersionProvider FileVersionProvider { get; set; } = default!;

    /// <summary>
    /// Sequence numbers are fixed per source position and never reused, including across the
    /// if/else branches, so Blazor's diff can match elements between renders; renumbering them or
    /// reusing one in two branches would break that matching.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Trigger link that sits outside the modal; its title is the localized tooltip.
        builder.OpenElement(0, "a");
        builder.AddAttribute(1, "id", "tableSettingsShowBtn");
        builder.AddAttribute(2, "class", "table-settings-panel__trigger");
        builder.AddAttribute(3, "title", (string)Localizer["TableSettings_ShowSettingsPanel"]);
        // The single-argument AddAttribute form adds a value-less attribute, which is how the
        // scope marker is written.
        builder.AddAttribute(4, CssScope);
        builder.OpenElement(5, "img");
        // AddAutoVersion appends a version query to the icon path so a changed file isn't served
        // from the browser cache.
        builder.AddAttribute(6, "src", FileVersionProvider.AddAutoVersion("/Images/settings-icon.svg"));
        // A value-less alt renders as an empty alt, so the icon carries no alternative text.
        builder.AddAttribute(7, "alt");
        builder.AddAttribute(8, "class", "table-settings-panel__trigger-icon");
        builder.AddAttribute(9, CssScope);
        builder.CloseElement();
        builder.CloseElement();
        // Literal whitespace between the trigger and the modal, kept as static markup.
        builder.AddMarkupContent(10, "\r\n\r\n");

        // Modal root: "modal fade", tabindex -1 and data-backdrop="false" are Bootstrap modal
        // conventions, the last one turning off the backdrop.
        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "modal fade");
        builder.AddAttribute(13, "id", "settingsSetsModal");
        builder.AddAttribute(14, "tabindex", "-1");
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
        builder.OpenElement(26, "h3");
        builder.AddAttribute(27, "class", "table-settings-panel__title");
        builder.AddAttribute(28, CssScope);
        builder.AddContent(29, (string)Localizer["TableSettings_Header"]);
        builder.CloseElement();
        // Close button written as raw markup; data-dismiss="modal" lets Bootstrap close the modal
        // without a handler here.
        builder.AddMarkupContent(30, "\r\n                <button id=\"tableSettingsCloseBtn\" type=\"button\" class=\"btn-close\" data-dismiss=\"modal\" aria-label=\"Close\" b-a7k0nc59tc></button>");
        builder.CloseElement();
        builder.AddMarkupContent(31, "\r\n\r\n            ");

        builder.OpenElement(32, "div");
        builder.AddAttribute(33, "class", "table-settings-panel__body");
        builder.AddAttribute(34, CssScope);
        // Hidden input with no value; it is written empty on every render.
        builder.AddMarkupContent(35, "<input id=\"tableSettingsId\" type=\"hidden\" b-a7k0nc59tc>\r\n\r\n                ");
        builder.OpenElement(36, "table");
        builder.AddAttribute(37, "class", "table-settings-panel__table");
        builder.AddAttribute(38, CssScope);
        builder.OpenElement(39, "thead");
        builder.AddAttribute(40, CssScope);
        builder.OpenElement(41, "tr");
        builder.AddAttribute(42, CssScope);
        builder.OpenElement(43, "th");
        builder.AddAttribute(44, "class", "table-settings-panel__th table-settings-panel__th--name");
        builder.AddAttribute(45, CssScope);
        builder.AddContent(46, (string)Localizer["TableSettings_ColumnName"]);
        builder.CloseElement();
        builder.AddMarkupContent(47, "\r\n                        ");
        builder.OpenElement(48, "th");
        builder.AddAttribute(49, "class", "table-settings-panel__th table-settings-panel__th--center");
        builder.AddAttribute(50, CssScope);
        builder.AddContent(51, (string)Localizer["TableSettings_ColumnVisibility"]);
        builder.CloseElement();
        builder.AddMarkupContent(52, "\r\n                        ");
        builder.OpenElement(53, "th");
        builder.AddAttribute(54, "class", "table-settings-panel__th table-settings-panel__th--center");
        builder.AddAttribute(55, CssScope);
        builder.AddContent(56, (string)Localizer["TableSettings_ColumnOrder"]);
        builder.CloseElement();
        builder.AddMarkupContent(57, "\r\n                        ");
        builder.OpenElement(58, "th");
        builder.AddAttribute(59, "class", "table-settings-panel__th table-settings-panel__th--center");
        builder.AddAttribute(60, CssScope);
        builder.AddContent(61, (string)Localizer["TableSettings_ColumnShowFastFilter"]);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        // The column rows are not produced by this component: the tbody is emitted empty with a
        // known id.
        builder.AddMarkupContent(62, "\r\n                    <tbody id=\"settingsColumns\" b-a7k0nc59tc></tbody>");
        // Closes the settings table opened above.
        builder.CloseElement();

        // Default-queue checkbox section, rendered only for the WorkDefinitions controller.
        if (ControllerName == "WorkDefinitions")
        {
            builder.OpenElement(63, "div");
            builder.AddAttribute(64, "class", "table-settings-panel__default-queue");
            builder.AddAttribute(65, CssScope);
            builder.AddMarkupContent(66, "<label class=\"checkbox table-settings-panel__default-queue-label\" b-a7k0nc59tc><input type=\"checkbox\" id=\"tableSettingsShowDefaultOnly\" b-a7k0nc59tc>\r\n                            <span b-a7k0nc59tc></span></label>\r\n                        ");
            builder.OpenElement(67, "span");
            builder.AddAttribute(68, "class", "table-settings-panel__default-queue-text");
            builder.AddAttribute(69, CssScope);
            builder.AddContent(70, (string)Localizer["OnlyWithDefaultQueue"]);
            builder.CloseElement();
            builder.CloseElement();
        }

        // Success-indicator section, under the same WorkDefinitions condition as the block above.
        if (ControllerName == "WorkDefinitions")
        {
            builder.OpenElement(71, "div");
            builder.AddAttribute(72, "class", "settings-success-indicator-container");
            builder.AddAttribute(73, CssScope);
            builder.OpenElement(74, "div");
            builder.AddAttribute(75, "class", "settings-success-indicator-title-container");
            builder.AddAttribute(76, CssScope);
            builder.OpenElement(77, "span");
            builder.AddAttribute(78, "class", "settings-success-indicator-title");
            builder.AddAttribute(79, CssScope);
            builder.AddContent(80, (string)Localizer["SuccessIndicator"]);
            builder.CloseElement();
            builder.AddMarkupContent(81, "\r\n                            ");
            builder.OpenElement(82, "a");
            builder.AddAttribute(83, "class", "infolink");
            builder.AddAttribute(84, "target", "_blank");
            // The link href comes from the helper with the "tasks" key; the anchor is emitted with
            // no text content.
            builder.AddAttribute(85, "href", UserHintHelper.GetKnowledgeBasePageUrl("tasks"));
            builder.AddAttribute(86, CssScope);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(87, "\r\n\r\n                        ");

            builder.OpenElement(88, "div");
            builder.AddAttribute(89, "class", "settings-success-indicator-dropdown-container");
            builder.AddAttribute(90, CssScope);
            builder.OpenElement(91, "span");
            builder.AddAttribute(92, "class", "settings-success-indicator-period-title");
            builder.AddAttribute(93, CssScope);
            builder.AddContent(94, (string)Localizer["SuccessIndicatorPeriod"]);
            builder.CloseElement();
            builder.AddMarkupContent(95, "\r\n\r\n                            ");
            // Each option value is the enum's integer value and its text is the localizer entry
            // keyed by the enum name.
            builder.OpenElement(96, "select");
            builder.AddAttribute(97, "id", "tableSettingsSuccessIndicatorPeriodSelect");
            builder.AddAttribute(98, CssScope);

            // Month is always written first. It is marked selected when SuccessPeriod is null or
            // Month; for example, null yields Month selected, and none of the later options can
            // match null.
            if (SuccessPeriod is null || SuccessPeriod == PeriodExt.Month)
            {
                builder.OpenElement(99, "option");
                builder.AddAttribute(100, "value", (int)PeriodExt.Month);
                builder.AddAttribute(101, "selected");
                builder.AddAttribute(102, CssScope);
                builder.AddContent(103, (string)Localizer[PeriodExt.Month.ToString()]);
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(104, "option");
                builder.AddAttribute(105, "value", (int)PeriodExt.Month);
                builder.AddAttribute(106, CssScope);
                builder.AddContent(107, (string)Localizer[PeriodExt.Month.ToString()]);
                builder.CloseElement();
            }

            // Lists every other PeriodExt value in the order Enum.GetValues returns them; Except
            // also drops duplicate values.
            foreach (var period in Enum.GetValues<PeriodExt>().Except(new[] { PeriodExt.Month }))
            {
                // At most one option ends up selected, because SuccessPeriod can equal only one
                // value; if it equals Month, the loop never sees it.
                if (SuccessPeriod == period)
                {
                    builder.OpenElement(108, "option");
                    builder.AddAttribute(109, "value", (int)period);
                    builder.AddAttribute(110, "selected");
                    builder.AddAttribute(111, CssScope);
                    builder.AddContent(112, (string)Localizer[period.ToString()]);
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(113, "option");
                    builder.AddAttribute(114, "value", (int)period);
                    builder.AddAttribute(115, CssScope);
                    builder.AddContent(116, (string)Localizer[period.ToString()]);
                    builder.CloseElement();
                }
            }

            // Closes the select, the dropdown container and the section container, in that order.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        // Auto-refresh block: an icon, a label and a numeric input on one row, followed by a
        // comment and a validation-error span.
        if (AllowsAutoRefresh)
        {
            builder.OpenElement(117, "div");
            builder.AddAttribute(118, "class", "table-settings-panel__auto-refresh");
            builder.AddAttribute(119, CssScope);
            builder.OpenElement(120, "div");
            builder.AddAttribute(121, "class", "table-settings-panel__auto-refresh-row");
            builder.AddAttribute(122, CssScope);
            builder.OpenElement(123, "img");
            builder.AddAttribute(124, "src", FileVersionProvider.AddAutoVersion("/Images/autorefresh_on.svg"));
            builder.AddAttribute(125, "alt");
            builder.AddAttribute(126, "class", "table-settings-panel__auto-refresh-icon");
            builder.AddAttribute(127, CssScope);
            builder.CloseElement();
            builder.AddMarkupContent(128, "\r\n                            ");
            builder.OpenElement(129, "span");
            builder.AddAttribute(130, "class", "table-settings-panel__auto-refresh-label");
            builder.AddAttribute(131, CssScope);
            builder.AddContent(132, (string)Localizer["TableSettings_AutoRefreshSettings"]);
            builder.CloseElement();
            builder.AddMarkupContent(133, "\r\n                            ");
            // The input starts at 0 with a minimum of 0 and a step of 1; these values are passed
            // as strings, and Clearable is passed as a bool.
            builder.OpenComponent<NumericInput>(134);
            builder.AddComponentParameter(135, "Value", "0");
            builder.AddComponentParameter(136, "Min", "0");
            builder.AddComponentParameter(137, "Step", "1");
            builder.AddComponentParameter(138, "Clearable", true);
            builder.AddComponentParameter(139, "Class", "table-settings-panel__auto-refresh-input");
            builder.AddComponentParameter(140, "id", "tableSettingsAutoRefreshInput");
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(141, "\r\n                        ");
            builder.OpenElement(142, "span");
            builder.AddAttribute(143, "class", "table-settings-panel__auto-refresh-comment");
            builder.AddAttribute(144, CssScope);
            builder.AddContent(145, (string)Localizer["TableSettings_AutoRefreshSettingsComment"]);
            builder.CloseElement();
            builder.AddMarkupContent(146, "\r\n                        ");
            builder.OpenElement(147, "span");
            // The error text is written into this span on every render; this component has no
            // condition that leaves it out.
            builder.AddAttribute(148, "id", "tableSettingsAutoRefreshValidationError");
            builder.AddAttribute(149, "class", "table-settings-panel__auto-refresh-error");
            builder.AddAttribute(150, CssScope);
            builder.AddContent(151, (string)Localizer["TableSettings_AutoRefreshSettingsValidationError"]);
            builder.CloseElement();
            builder.CloseElement();
        }

        // Closes the body div that holds the table and the optional sections, so the footer below
        // renders outside it.
        builder.CloseElement();
        builder.AddMarkupContent(152, "\r\n\r\n            ");

        builder.OpenElement(153, "div");
        builder.AddAttribute(154, "class", "table-settings-panel__footer");
        builder.AddAttribute(155, CssScope);
        // Save button, styled as the primary variant.
        builder.OpenComponent<Button>(156);
        builder.AddComponentParameter(157, "id", "tableSettingsApplyBtn");
        builder.AddComponentParameter(158, "Variant", ButtonVariant.Primary);
        // The label is passed as a RenderFragment with its own builder and sequence numbering; the
        // localizer lookup runs when the button renders its content.
        builder.AddAttribute(159, "ChildContent", (RenderFragment)(content => content.AddContent(160, (string)Localizer["Save_Button"])));
        builder.CloseComponent();
        builder.AddMarkupContent(161, "\r\n                ");
        builder.OpenComponent<Button>(162);
        builder.AddComponentParameter(163, "id", "tableSettingsCancelBtn");
        builder.AddComponentParameter(164, "Variant", ButtonVariant.Secondary);
        builder.AddAttribute(165, "ChildContent", (RenderFragment)(content => content.AddContent(166, (string)Localizer["TableSettings_CancelBtn"])));
        builder.CloseComponent();
        // The spacer between Cancel and the two reset buttons is static markup carrying the scope
        // marker inline.
        builder.AddMarkupContent(167, "\r\n                <div class=\"table-settings-panel__footer-spacer\" b-a7k0nc59tc></div>\r\n                ");
        builder.OpenComponent<Button>(168);
        builder.AddComponentParameter(169, "id", "tableSettingsResetColumnsWidthBtn");
        builder.AddComponentParameter(170, "Variant", ButtonVariant.Ghost);
        builder.AddAttribute(171, "ChildContent", (RenderFragment)(content => content.AddContent(172, (string)Localizer["TableSettings_ResetColumnsWidth"])));
        builder.CloseComponent();
        builder.AddMarkupContent(173, "\r\n                ");
        builder.OpenComponent<Button>(174);
        builder.AddComponentParameter(175, "id", "tableSettingsResetBtn");
        builder.AddComponentParameter(176, "Variant", ButtonVariant.Ghost);
        builder.AddAttribute(177, "ChildContent", (RenderFragment)(content => content.AddContent(178, (string)Localizer["TableSettings_ResetSettings"])));
        builder.CloseComponent();
        builder.CloseElement();

        // Closes the content, dialog and modal root divs, in that order.
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }
}
