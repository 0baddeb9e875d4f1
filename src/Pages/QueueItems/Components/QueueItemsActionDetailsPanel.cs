/*
 * Renders a hidden dialog laid out as a side panel. It has a header with an empty title and a
 * close button, a table with an ID column plus localized Status and Result columns over an empty
 * body, and a footer with a localized Close button. Nothing in this component fills the title or
 * rows, or handles the buttons. Those elements carry fixed ids so other code can find them. The
 * only data the component reads is text from the localizer.
 */
#pragma warning disable 1591
using Master.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.Extensions.Localization;

namespace Master.Pages.QueueItems.Components
{
    public class QueueItemsActionDetailsPanel : global::Microsoft.AspNetCore.Components.ComponentBase
    {
        #pragma warning disable 1998
        protected override void BuildRenderTree(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            // The modal and fade classes, together with aria-hidden set to true, keep the dialog
            // hidden until something opens it. A tabindex of -1 lets it take focus without joining
            // the normal tab order.
            __builder.AddAttribute(1, "class", "modal fade queue-items-action-details-modal");
            __builder.AddAttribute(2, "id", "queue-items-action-details-modal");
            __builder.AddAttribute(3, "tabindex", "-1");
            __builder.AddAttribute(4, "role", "dialog");
            __builder.AddAttribute(5, "aria-hidden", "true");
            __builder.AddAttribute(6, "data-backdrop", "false");
            // Every element here carries this same attribute with no value. Elements added to this
            // markup need it too if they should match style rules keyed on it.
            __builder.AddAttribute(7, "b-kfkq5j7shg");
            __builder.OpenElement(8, "div");
            __builder.AddAttribute(9, "class", "modal-dialog queue-items-action-details-sidebar");
            __builder.AddAttribute(10, "role", "document");
            __builder.AddAttribute(11, "b-kfkq5j7shg");
            __builder.OpenElement(12, "div");
            __builder.AddAttribute(13, "class", "modal-content queue-items-action-details-sidebar__content");
            __builder.AddAttribute(14, "b-kfkq5j7shg");
            // The heading is emitted empty, so its text has to be set from outside this component
            // after rendering. The close button here has no click handler attached.
            __builder.AddMarkupContent(15, "<div class=\"queue-items-action-details-sidebar__header\" b-kfkq5j7shg><h3 id=\"queue-items-action-details-title\" class=\"queue-items-action-details-sidebar__title\" b-kfkq5j7shg></h3>\n                <button id=\"queue-items-action-details-close\" type=\"button\" class=\"btn-close\" aria-label=\"Close\" b-kfkq5j7shg></button></div>\n\n            ");
            __builder.OpenElement(16, "div");
            __builder.AddAttribute(17, "class", "queue-items-action-details-sidebar__body");
            __builder.AddAttribute(18, "b-kfkq5j7shg");
            __builder.OpenElement(19, "table");
            __builder.AddAttribute(20, "class", "queue-items-action-details-sidebar__table");
            __builder.AddAttribute(21, "b-kfkq5j7shg");
            __builder.OpenElement(22, "thead");
            __builder.AddAttribute(23, "b-kfkq5j7shg");
            __builder.OpenElement(24, "tr");
            __builder.AddAttribute(25, "b-kfkq5j7shg");
            __builder.AddMarkupContent(26, "<th b-kfkq5j7shg>ID</th>\n                            ");
            __builder.OpenElement(27, "th");
            __builder.AddAttribute(28, "b-kfkq5j7shg");
            // Casting the localized string gives its value. If no resource entry exists for the
            // key, the key itself, such as Status, is shown. The ID header above is fixed text and
            // is not localized.
            __builder.AddContent(29, (string)Localizer["Status"]);
            __builder.CloseElement();
            __builder.AddMarkupContent(30, "\n                            ");
            __builder.OpenElement(31, "th");
            __builder.AddAttribute(32, "b-kfkq5j7shg");
            __builder.AddContent(33, (string)Localizer["Result"]);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            // The table body is rendered empty and found by its id, so rows are added to it from
            // elsewhere. Because the ids are fixed, two instances on one page would share them.
            __builder.AddMarkupContent(34, "\n                    <tbody id=\"queue-items-action-details-rows\" b-kfkq5j7shg></tbody>");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(35, "\n\n            ");
            __builder.OpenElement(36, "div");
            __builder.AddAttribute(37, "class", "queue-items-action-details-sidebar__footer");
            __builder.AddAttribute(38, "b-kfkq5j7shg");
            __builder.OpenElement(39, "button");
            __builder.AddAttribute(40, "id", "queue-items-action-details-footer-close");
            __builder.AddAttribute(41, "type", "button");
            __builder.AddAttribute(42, "class", "queue-items-action-details-sidebar__close-button");
            __builder.AddAttribute(43, "b-kfkq5j7shg");
            // This footer button also has no handler here. Like the header close button, its
            // behaviour comes from whatever binds to its id.
            __builder.AddContent(44, (string)Localizer["Close"]);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
        }
        #pragma warning restore 1998

        [Inject]
        private IStringLocalizer<SharedResource> Localizer { get; set; }

        [Inject]
        private IFileVersionProvider FileVersionProvider { get; set; }
    }
}
#pragma warning restore 1591
