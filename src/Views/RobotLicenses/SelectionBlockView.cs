/*
 * Renders a fixed block of HTML for a selection bar that shows how many licenses are selected and
 * offers a Delete button with a confirmation popover holding Delete and Cancel buttons.
 * ExecuteAsync writes literal markup in order, interleaving four localized strings looked up by
 * key through the injected Localizer. No model data is read, so every rendering produces the same
 * markup apart from the current culture's text.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc.Localization;
using Microsoft.AspNetCore.Mvc.Razor;
using Microsoft.AspNetCore.Mvc.Razor.Internal;
using Master.Shared;

namespace Master.Views.RobotLicenses
{
    /// <summary>
    /// The object model is never read, so the page only needs Localizer to be injected before
    /// ExecuteAsync runs.
    /// </summary>
    internal sealed class SelectionBlockView : RazorPage<object>
    {
        /// <summary>
        /// Filled in through the RazorInject attribute; the private setter keeps other classes from
        /// assigning it.
        /// </summary>
        [RazorInject]
        public IHtmlLocalizer<SharedResource> Localizer { get; private set; }

        public override Task ExecuteAsync()
        {
            // The block and the popover both start with the hidden class and the checkbox starts
            // checked, and this markup never changes those states.
            WriteLiteral("\r\n" +
                "<div id=\"delete-selection-block\" class=\"delete-selection-block hidden\">\r\n" +
                "    <div class=\"delete-selection-block-info\">\r\n" +
                "        <input type=\"checkbox\" id=\"delete-selection-block-checkbox\" class=\"delete-selection-block-checkbox\" checked />\r\n" +
                "        <span id=\"delete-selection-block-label\" class=\"delete-selection-block-label\">\r\n" +
                "            ");
            Write(Localizer["SelectedLicensesCountLabel"]);
            // The counter always renders as 0, and each anchor's onclick returns false, which
            // cancels the default link action on click; the fixed ids must stay unique within the
            // page, so the block should be rendered only once.
            WriteLiteral(" <span id=\"delete-selection-items-selected\">0</span>\r\n" +
                "\t\t</span>\r\n" +
                "    </div>\r\n" +
                "    <div class=\"delete-selection-block-actions\">\r\n" +
                "        <a onclick=\"return false;\" id=\"delete-selection-btn-delete\" class=\"delete-selection-block-delete-btn\">\r\n" +
                "            <i class=\"delete-btn-icon\"></i>\r\n" +
                "\t\t\t<span>");
            // The same Delete key labels both this button and the confirm button inside the
            // popover.
            Write(Localizer["Delete"]);
            WriteLiteral("</span>\r\n" +
                "\t\t</a>\r\n" +
                "        <div id=\"delete-selection-confirm-popover\" class=\"delete-selection-confirm-popover hidden\" role=\"dialog\">\r\n" +
                "            <div class=\"delete-selection-confirm-popover-arrow\"></div>\r\n" +
                "            <div class=\"delete-selection-confirm-popover-body\">\r\n" +
                "                <div class=\"delete-selection-confirm-popover-icon-container\">\r\n" +
                "                    <i class=\"delete-selection-confirm-popover-icon\"></i>\r\n" +
                "                </div>\r\n" +
                "                <div class=\"delete-selection-confirm-popover-content\">\r\n" +
                "                    <div class=\"delete-selection-confirm-popover-message\">\r\n" +
                "                        <span>\r\n" +
                "                            ");
            Write(Localizer["ConfirmDeleteLicensesMessage"]);
            WriteLiteral("\r\n" +
                "                        </span>\r\n" +
                "                    </div>\r\n" +
                "                    <div class=\"delete-selection-confirm-popover-buttons\">\r\n" +
                "                        <a onclick=\"return false;\" id=\"delete-selection-btn-confirm-delete\" class=\"delete-selection-btn-confirm-delete\">");
            Write(Localizer["Delete"]);
            WriteLiteral("</a>\r\n" +
                "                        <a onclick=\"return false;\" id=\"delete-selection-btn-confirm-cancel\"  class=\"delete-selection-btn-confirm-cancel\">");
            Write(Localizer["Cancel"]);
            WriteLiteral("</a>\r\n" +
                "\t\t\t\t\t</div>\r\n" +
                "\t\t\t\t</div>\r\n" +
                "\t\t\t</div>\r\n" +
                "\t\t</div>\r\n" +
                "\t</div>\r\n" +
                "</div>\r\n");
            // Nothing is awaited, so an already completed task is returned.
            return Task.CompletedTask;
        }
    }
}
