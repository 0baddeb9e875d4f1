/*
 * A free-text form input that can open a list of suggestions filtered by its current text. Typed
 * text goes through the inherited value pipeline via CurrentValueAsString, and
 * TryParseValueFromString accepts every string unchanged. The list shows only while IsVisible is
 * true. An Escape keyup sets it, and picking an item or pressing the x button clears it. When the
 * list renders, its ul element is captured into ComboboxItemsContainer, and the render that
 * follows moves focus onto it.
 */
using System.Linq;
using Master.HtmlHelpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.QuickGrid;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.Extensions.Logging;

namespace Master.Pages.Common.Combobox
{
    public class InputCombobox : InputBase<string>
    {
        [Inject]
        private IFileVersionProvider FileVersionProvider { get; set; } = default!;

        /// <summary>
        /// Only HandleEscape sets this to true, and SelectValueAsync and OnClearSearchClick set it
        /// back to false. BuildRenderTree and OnAfterRenderAsync read it.
        /// </summary>
        private bool IsVisible { get; set; }
        [Parameter]
        public List<string> Items { get; set; }

        [Parameter]
        public string DefaultValue { get; set; }

        [Inject]
        private ILogger<InputCombobox> Logger { get; set; }

        /// <summary>
        /// Set by the element reference capture on the list. It keeps the last captured list after
        /// the list is hidden, which is why OnAfterRenderAsync checks IsVisible first.
        /// </summary>
        public ElementReference? ComboboxItemsContainer { get; set; }

        /// <summary>
        /// Writing CurrentValueAsString runs the parse step and then updates the bound value, so a
        /// chosen item reaches the form the same way typed text does.
        /// </summary>
        private void SelectValueAsync(string item)
        {
            CurrentValueAsString = item;
            IsVisible = false;
        }

        private void OnClearSearchClick()
        {
            if (Value is not null)
            {
                // Clearing leaves the empty string rather than null, and the filter treats both
                // alike, so every item matches again.
                CurrentValueAsString = "";
            }

            IsVisible = false;
        }

        /// <summary>
        /// Handles keyup on the text box. Only the Escape key does anything, and it opens the
        /// suggestion list.
        /// </summary>
        private void HandleEscape(KeyboardEventArgs e)
        {
            switch (e.Key)
            {
                case "Escape":
                    IsVisible = true;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Accepts any string as it is and never sets an error message, so no input is rejected as
        /// unparsable.
        /// </summary>
        protected override bool TryParseValueFromString(string value, out string result, out string validationErrorMessage)
        {
            result = value;
            validationErrorMessage = null;

            return true;
        }

        /// <summary>
        /// Focus has to wait until after render because the ul element exists in the browser only
        /// once the render that added it has been applied.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (IsVisible)
            {
                if (this.ComboboxItemsContainer != null)
                {
                    await ComboboxItemsContainer.Value.FocusAsync();
                }
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "input-group");

            builder.OpenElement(2, "input");
            builder.AddAttribute(3, "class", "form-control");
            builder.AddAttribute(4, "placeholder", DefaultValue);
            builder.AddAttribute(5, "onkeyup", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleEscape));
            builder.AddAttribute(6, "value", BindConverter.FormatValue(Value));
            // Binds on input rather than change, so each keystroke updates Value and the list is
            // refiltered in the same render.
            builder.AddAttribute(7, "oninput", EventCallback.Factory.CreateBinder(this, newValue => CurrentValueAsString = newValue, Value));
            // Marks value as the attribute this input event updates, which lets the renderer keep
            // the text box's value in step with Value.
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();

            builder.AddMarkupContent(8, "\r\n\r\n    ");

            builder.OpenElement(9, "button");
            builder.AddAttribute(10, "class", "btn btn-outline-primary");
            builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClearSearchClick));
            builder.AddContent(12, "x");
            builder.CloseElement();

            if (IsVisible)
            {
                builder.OpenElement(13, "ul");
                builder.AddAttribute(14, "class", "list-group position-absolute w-100 mt-2");
                builder.AddElementReferenceCapture(15, element => ComboboxItemsContainer = element);

                // A case-sensitive substring match on the current text. With Value "ap", the items
                // apple, Grape and Apricot give apple and Grape. A null Value matches every item.
                foreach (var item in Items.Where(x => x.Contains(Value ?? "")))
                {
                    builder.OpenElement(16, "li");
                    builder.AddAttribute(17, "class", "list-group-item list-group-item-action");
                    // Each handler captures its own item, so clicking a row stores that row's
                    // text.
                    builder.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectValueAsync(item)));
                    builder.AddContent(19, item);
                    builder.CloseElement();
                }

                builder.CloseElement();
            }

            builder.CloseElement();
        }
    }
}
