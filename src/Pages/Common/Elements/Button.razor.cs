/*
 * Renders a styled button, or an anchor when Href is non-empty, with optional icons on the left,
 * centre and right and a text span between them. BuildCssClass turns Variant, Disabled and Class
 * into the class string. RenderContent lays out the icons and text above a base sequence number
 * that each branch chooses. Every rendered element gets the valueless ScopeAttribute, and icon
 * paths pass through AddAutoVersion with the injected FileVersionProvider.
 */
using Master.HtmlHelpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Mvc.ViewFeatures;

namespace Master.Pages.Common.Elements
{
    public class Button : ComponentBase
    {
        /// <summary>
        /// Added without a value to the root element, the text span and each icon image.
        /// </summary>
        private const string ScopeAttribute = "b-nql4qpttog";

        [Parameter]
        public RenderFragment ChildContent { get; set; }

        [Parameter]
        public ButtonVariant Variant { get; set; }

        [Parameter]
        public string? Href { get; set; }

        [Parameter]
        public bool Disabled { get; set; } = false;

        [Parameter]
        public string IconLeft { get; set; }

        [Parameter]
        public string IconCenter { get; set; }

        [Parameter]
        public string IconRight { get; set; }

        [Parameter]
        public string? Class { get; set; }

        [Parameter(CaptureUnmatchedValues = true)]
        public Dictionary<string, object>? AdditionalAttributes { get; set; }

        // Computes the final CSS class name based on the variant and other parameters
        private string CssClass => BuildCssClass();

        [Inject]
        private IFileVersionProvider FileVersionProvider { get; set; } = default!;

        [Parameter]
        public string Type { get; set; } = "button";

        /// <summary>
        /// Any Variant value not listed falls back to btn--primary. Example: Danger with Disabled
        /// true and Class "w-100" gives "btn btn--danger btn--disabled w-100".
        /// </summary>
        private string BuildCssClass()
        {
            // Map variants to CSS class names
            var variantClass = Variant switch
            {
                ButtonVariant.Primary => "btn--primary",
                ButtonVariant.Secondary => "btn--secondary",
                ButtonVariant.Ghost => "btn--ghost",
                ButtonVariant.Danger => "btn--danger",
                ButtonVariant.Filled => "btn--filled",
                _ => "btn--primary"
            };

            // Compose the final class list
            var cssClass = $"btn {variantClass}";

            if (Disabled)
            {
                cssClass += " btn--disabled";
            }

            if (!string.IsNullOrEmpty(Class))
            {
                cssClass += $" {Class}";
            }

            return cssClass;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The two branches use separate sequence ranges, 0 to 23 for the anchor and 24 upward
            // for the button, so switching between them never reuses a sequence number.
            if (!string.IsNullOrEmpty(Href))
            {
                builder.OpenElement(0, "a");
                builder.AddAttribute(1, "href", Href);
                builder.AddAttribute(2, "class", CssClass);
                // Captured attributes come after class, so a captured attribute named class or
                // href replaces the one set here; extra CSS belongs in Class instead. On this
                // branch Disabled only adds the btn--disabled class.
                builder.AddMultipleAttributes(3, AdditionalAttributes);
                builder.AddAttribute(4, ScopeAttribute);
                RenderContent(builder, 5);
                builder.CloseElement();
                return;
            }

            builder.OpenElement(24, "button");
            builder.AddAttribute(25, "type", Type);
            builder.AddAttribute(26, "class", CssClass);
            builder.AddAttribute(27, "disabled", Disabled);
            // As on the anchor, captured attributes can replace the type, class or disabled values
            // set just above.
            builder.AddMultipleAttributes(28, AdditionalAttributes);
            builder.AddAttribute(29, ScopeAttribute);
            RenderContent(builder, 30);
            builder.CloseElement();
        }

        /// <summary>
        /// Each part takes a fixed slot above the base: left icon base to base+4, centre icon
        /// base+5 to base+9, text span base+10 to base+13, right icon base+14 to base+18. With base
        /// 5 the anchor's content ends at 23, just below the button's 24. With base 30 the button's
        /// content ends at 48.
        /// </summary>
        private void RenderContent(RenderTreeBuilder builder, int sequence)
        {
            RenderIcon(builder, sequence, IconLeft, "btn-icon btn-icon--left");
            RenderIcon(builder, sequence + 5, IconCenter, "btn-icon btn-icon--center");

            if (ChildContent != null)
            {
                builder.OpenElement(sequence + 10, "span");
                builder.AddAttribute(sequence + 11, "class", "btn-text");
                builder.AddAttribute(sequence + 12, ScopeAttribute);
                builder.AddContent(sequence + 13, ChildContent);
                builder.CloseElement();
            }

            // The right icon comes after the text span, so the markup order is left icon, centre
            // icon, text, right icon.
            RenderIcon(builder, sequence + 14, IconRight, "btn-icon btn-icon--right");
        }

        /// <summary>
        /// Uses five sequence numbers, sequence to sequence+4, and renders nothing when the path is
        /// null or empty.
        /// </summary>
        private void RenderIcon(RenderTreeBuilder builder, int sequence, string icon, string iconClass)
        {
            if (string.IsNullOrEmpty(icon))
            {
                return;
            }

            builder.OpenElement(sequence, "img");
            builder.AddAttribute(sequence + 1, "src", FileVersionProviderExtensions.AddAutoVersion(FileVersionProvider, icon));
            // alt is written without a value.
            builder.AddAttribute(sequence + 2, "alt");
            builder.AddAttribute(sequence + 3, "class", iconClass);
            builder.AddAttribute(sequence + 4, ScopeAttribute);
            builder.CloseElement();
        }
    }
}
