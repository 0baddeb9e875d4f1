/*
 * Renders a radio input wrapped in a label together with its text, so clicking the text selects
 * the radio. The name, value, checked state and handlers all come in through the captured
 * attributes.
 */
using Master.HtmlHelpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Mvc.ViewFeatures;

namespace Master.Pages.Common.Elements
{
    public class Radio : ComponentBase
    {
        [Parameter(CaptureUnmatchedValues = true)]
        public Dictionary<string, object> AdditionalAttributes { get; set; }

        [Inject]
        private IFileVersionProvider FileVersionProvider { get; set; } = default!;

        [Parameter, EditorRequired]
        public string Label { get; set; } = "";

        [Parameter]
        public string CssClass { get; set; } = "";

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "label");
            builder.AddAttribute(1, "class", "radio " + CssClass);
            builder.AddAttribute(2, "b-ujy4q2362o");

            builder.OpenElement(3, "input");
            builder.AddAttribute(4, "type", "radio");
            // These come after type, so a captured type would replace radio.
            builder.AddMultipleAttributes(5, AdditionalAttributes);
            builder.AddAttribute(6, "b-ujy4q2362o");
            builder.CloseElement();

            builder.AddMarkupContent(7, "\r\n    ");

            builder.OpenElement(8, "span");
            builder.AddAttribute(9, "b-ujy4q2362o");
            // Label is shown in a span next to the input.
            builder.AddContent(10, Label);
            builder.CloseElement();

            builder.CloseElement();
        }
    }
}
