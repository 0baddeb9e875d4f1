/*
 * Wraps a label and a slot for child content in a form-field container. IsSection, IsRequired and
 * HasError each add a modifier class, to the container, the label and the input slot in turn. The
 * label's for attribute points at InputId.
 */
using Master.HtmlHelpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Mvc.ViewFeatures;

namespace Master.Pages.Common.Elements
{
    public class FormField : ComponentBase
    {
        [Parameter, EditorRequired]
        public string Label { get; set; } = "";

        [Parameter]
        public string InputId { get; set; }

        [Parameter]
        public bool IsSection { get; set; } = false;

        [Parameter]
        public RenderFragment ChildContent { get; set; }

        [Parameter]
        public bool IsRequired { get; set; } = false;

        [Parameter]
        public bool HasError { get; set; } = false;

        [Inject]
        private IFileVersionProvider FileVersionProvider { get; set; } = default!;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            // With IsSection true the class is "form-field form-field--section". With it false,
            // only "form-field " with a trailing space remains.
            builder.AddAttribute(1, "class", "form-field " + (IsSection ? "form-field--section" : ""));
            builder.AddAttribute(2, "b-1dayxd9m93");

            builder.OpenElement(3, "label");
            // A null InputId leaves for off, since Blazor omits attributes whose value is null.
            builder.AddAttribute(4, "for", InputId);
            builder.AddAttribute(5, "class", "form-field__label " + (IsRequired ? "required" : ""));
            builder.AddAttribute(6, "b-1dayxd9m93");
            builder.AddContent(7, Label);
            builder.CloseElement();

            builder.AddMarkupContent(8, "\r\n    ");

            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "form-field__input " + (HasError ? "form-field__input--error" : ""));
            builder.AddAttribute(11, "b-1dayxd9m93");
            // The child content, usually the input itself, goes inside the div that takes the
            // error modifier, not inside the label.
            builder.AddContent(12, ChildContent);
            builder.CloseElement();

            builder.CloseElement();
        }
    }
}
