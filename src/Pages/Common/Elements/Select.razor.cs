/*
 * Renders a select element whose class combines a base class, an optional table modifier and any
 * class passed in. Options, when given, become option elements placed ahead of any child content.
 * All other captured attributes pass through to the select.
 */
using Master.HtmlHelpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Mvc.ViewFeatures;

namespace Master.Pages.Common.Elements
{
    public class Select : ComponentBase
    {
        [Parameter(CaptureUnmatchedValues = true)]
        public Dictionary<string, object> AdditionalAttributes { get; set; }

        [Parameter]
        public RenderFragment ChildContent { get; set; }

        [Parameter]
        public List<SelectOption> Options { get; set; }

        [Parameter]
        public SelectVariant Variant { get; set; }

        [Inject]
        private IFileVersionProvider FileVersionProvider { get; set; } = default!;

        /// <summary>
        /// Builds a fresh dictionary on every read, so removing class never alters the captured
        /// parameter. Example: Variant Table with class "w-50" gives "select select--table w-50".
        /// </summary>
        private Dictionary<string, object> SelectAttributes
        {
            get
            {
                var attributes = new Dictionary<string, object>(AdditionalAttributes ?? new Dictionary<string, object>());

                var cssClass = "select";
                if (Variant == SelectVariant.Table)
                {
                    cssClass += " select--table";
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
            builder.OpenElement(0, "select");
            builder.AddMultipleAttributes(1, SelectAttributes);
            builder.AddAttribute(2, "b-7gk5yyg9zf");

            // A null Options renders no option elements, and ChildContent still follows.
            if (Options != null)
            {
                foreach (var option in Options)
                {
                    builder.OpenElement(3, "option");
                    builder.AddAttribute(4, "value", option.Value);
                    // selected and disabled take booleans, so a false value leaves the attribute
                    // off the option.
                    builder.AddAttribute(5, "selected", option.Selected);
                    builder.AddAttribute(6, "disabled", option.Disabled);
                    builder.AddAttribute(7, "b-7gk5yyg9zf");
                    builder.AddContent(8, option.Text);
                    builder.CloseElement();
                }
            }

            builder.AddContent(9, ChildContent);
            builder.CloseElement();
        }
    }
}
