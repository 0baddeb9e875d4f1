/*
 * Renders a styled input, or a textarea when Multiline is true, and both get the same merged
 * attributes. The class is built like the select's: text-input, then text-input--table for the
 * Table variant, then any class passed in.
 */
using Master.HtmlHelpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Mvc.ViewFeatures;

namespace Master.Pages.Common.Elements
{
    public class TextInput : ComponentBase
    {
        [Parameter(CaptureUnmatchedValues = true)]
        public Dictionary<string, object> AdditionalAttributes { get; set; }

        [Parameter]
        public TextInputVariant Variant { get; set; }

        [Parameter]
        public bool Multiline { get; set; } = false;

        [Inject]
        private IFileVersionProvider FileVersionProvider { get; set; } = default!;

        private Dictionary<string, object> InputAttributes
        {
            get
            {
                // Copies the captured attributes so the parameter stays unchanged. Without a class
                // the result is "text-input" alone, or "text-input text-input--table" for Table.
                var attributes = new Dictionary<string, object>(AdditionalAttributes ?? new Dictionary<string, object>());

                var cssClass = "text-input";
                if (Variant == TextInputVariant.Table)
                {
                    cssClass += " text-input--table";
                }

                if (attributes.Remove("class", out var userClass))
                {
                    cssClass = $"{cssClass} {userClass}";
                }

                attributes["class"] = cssClass;

                return attributes;
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Each branch has its own sequence range, 0 to 2 for the textarea and 3 to 5 for the
            // input.
            if (Multiline)
            {
                builder.OpenElement(0, "textarea");
                builder.AddMultipleAttributes(1, InputAttributes);
                builder.AddAttribute(2, "b-hoet6hco4y");
                builder.CloseElement();
                return;
            }

            // No type is set here, so an input without a captured type is a text box by HTML
            // default.
            builder.OpenElement(3, "input");
            builder.AddMultipleAttributes(4, InputAttributes);
            builder.AddAttribute(5, "b-hoet6hco4y");
            builder.CloseElement();
        }
    }
}
