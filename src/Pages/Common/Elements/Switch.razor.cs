/*
 * Renders a checkbox styled as a switch: the input, then a label that acts as the track and holds
 * a static thumb span. The input's id and the label's for attribute both use InputId, so clicking
 * the track toggles the checkbox.
 */
using Master.HtmlHelpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Mvc.ViewFeatures;

namespace Master.Pages.Common.Elements
{
    public class Switch : ComponentBase
    {
        [Parameter(CaptureUnmatchedValues = true)]
        public Dictionary<string, object> AdditionalAttributes { get; set; }

        [Inject]
        private IFileVersionProvider FileVersionProvider { get; set; } = default!;

        [Parameter, EditorRequired]
        public string InputId { get; set; } = "";

        [Parameter]
        public string Label { get; set; } = "";

        [Parameter]
        public string CssClass { get; set; } = "";

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "checkbox-switch " + CssClass);

            builder.OpenElement(2, "input");
            builder.AddAttribute(3, "class", "checkbox-switch__input");
            builder.AddAttribute(4, "type", "checkbox");
            builder.AddAttribute(5, "id", InputId);
            // Captured attributes come after class, type and id, so one with the same name
            // replaces them. A replaced id would no longer match the label's for attribute.
            builder.AddMultipleAttributes(6, AdditionalAttributes);
            builder.CloseElement();

            builder.AddMarkupContent(7, "\r\n    ");

            builder.OpenElement(8, "label");
            builder.AddAttribute(9, "class", "checkbox-switch__track");
            builder.AddAttribute(10, "for", InputId);
            // The label has no visible text, so Label reaches assistive technology only as
            // aria-label.
            builder.AddAttribute(11, "aria-label", Label);
            builder.AddMarkupContent(12, "<span class=\"checkbox-switch__thumb\"></span>");
            builder.CloseElement();

            builder.CloseElement();
        }
    }
}
