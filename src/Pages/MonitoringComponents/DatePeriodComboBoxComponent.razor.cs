/*
 * Wraps a DevExpress combo box for choosing a date period, building the whole tree in code instead
 * of Razor markup. The parent supplies the periods, the current selection and an optional CSS
 * class. Each period's Text is used as a resource key for the shared localizer, both in the edit
 * box and in the drop-down list. A user's pick is written back into SelectedDatePeriod through the
 * combo box's value binding and passed to the parent through ValueChanged. The standard drop-down
 * button is hidden and replaced by one on the left that carries a localized tooltip.
 */
using System.Linq.Expressions;
using DevExpress.Blazor;
using Master.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.Extensions.Localization;
using EVVIVIO.Master.Common.ViewModels.BlazorComponents;

namespace Master.Pages.MonitoringComponents
{
    public class DatePeriodComboBoxComponent : ComponentBase
    {
        /// <summary>
        /// Resolves the resource keys held in each period's Text, plus the tooltip key; the
        /// framework sets it by injection before rendering, which is why the default is only a
        /// null-forgiving placeholder.
        /// </summary>
        [Inject] private IStringLocalizer<SharedResource> Localizer { get; set; } = null!;

        [Parameter]
        public EventCallback<DatePeriod> ValueChanged { get; set; }

        [Parameter]
        public IEnumerable<DatePeriod>? Items { get; set; }

        [Parameter]
        public DatePeriod? SelectedDatePeriod { get; set; }

        [Parameter]
        public string? CssClass { get; set; }

        protected override void OnAfterRender(bool firstRender)
        {
        }

        /// <summary>
        /// Runs from the SelectedItemChanged callback and hands the chosen period, as received, to
        /// the parent's ValueChanged handler.
        /// </summary>
        private async void OnDatePeriodChanged(DatePeriod? selectedPeriod)
        {
            await ValueChanged.InvokeAsync(selectedPeriod);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<DxComboBox<DatePeriod, DatePeriod>>(0);
            builder.AddAttribute(1, "CssClass", CssClass);
            builder.AddAttribute(2, "Data", Items);
            builder.AddAttribute(3, "TextFieldName", "Text");
            // The parent is told about a new selection through this callback, whereas the
            // ValueChanged callback at sequence 7 only stores the value in the local property.
            builder.AddAttribute(4, "SelectedItemChanged",
                EventCallback.Factory.Create<DatePeriod>(this, period => OnDatePeriodChanged(period)));
            // Hides the built-in button so that the one added under Buttons is the only drop-down
            // button shown.
            builder.AddAttribute(5, "ShowDropDownButton", false);
            builder.AddAttribute(6, "Value", SelectedDatePeriod);
            builder.AddAttribute(7, "ValueChanged",
                EventCallback.Factory.Create<DatePeriod>(this, value => SelectedDatePeriod = value));
            // Supplied alongside Value and ValueChanged to complete the binding; the
            // null-forgiving operator only quiets the nullable warning, and the lambda still reads
            // the current property.
            builder.AddAttribute(8, "ValueExpression", (Expression<Func<DatePeriod>>)(() => SelectedDatePeriod!));

            builder.AddAttribute(9, "EditBoxDisplayTemplate", (RenderFragment<DatePeriod>)(context => templateBuilder =>
            {
                templateBuilder.OpenElement(10, "div");
                templateBuilder.AddAttribute(11, "class", "monitoring-datepicker-template");
                templateBuilder.OpenElement(12, "div");
                templateBuilder.OpenElement(13, "span");
                // When nothing is selected the template may get no item, so a missing Text falls
                // back to the empty key instead of throwing.
                templateBuilder.AddContent(14, Localizer[context?.Text ?? ""].Value);
                templateBuilder.CloseElement();
                templateBuilder.CloseElement();
                templateBuilder.CloseElement();
            }));

            builder.AddAttribute(15, "ItemTemplate", (RenderFragment<DatePeriod>)(context => itemBuilder =>
            {
                itemBuilder.OpenElement(16, "div");
                itemBuilder.AddAttribute(17, "class", "monitoring-combobox-item-template");
                itemBuilder.OpenElement(18, "div");
                itemBuilder.AddAttribute(19, "class", "combobox-item-template-text");
                itemBuilder.OpenElement(20, "span");
                // Unlike the edit box template, Text is read without a null check; these items
                // come from the Items list.
                itemBuilder.AddContent(21, Localizer[context.Text].Value);
                itemBuilder.CloseElement();
                itemBuilder.CloseElement();
                itemBuilder.CloseElement();
            }));

            builder.AddAttribute(22, "Buttons", (RenderFragment)(buttonsBuilder =>
            {
                buttonsBuilder.OpenComponent<DxComboBoxDropDownButton>(23);
                // Places the replacement button before the text area instead of at the usual right
                // edge.
                buttonsBuilder.AddAttribute(24, "Position", EditorButtonPosition.Left);
                buttonsBuilder.AddAttribute(25, "CssClass", "monitoring-datepicker-dropdown");
                buttonsBuilder.AddAttribute(26, "Tooltip", Localizer["DatePeriodComboBoxTooltip"].Value);
                buttonsBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }

        [Inject] 
        private IFileVersionProvider FileVersionProvider { get; set; } = null!;
    }
}
