/*
 * Renders a dashboard widget frame: a header with the title (a link unless Link is empty), copy
 * and close icons, an optional description and an optional filter row, with ChildContent placed
 * below the header. The filter row appears only when ShowFilters is true and Parameters is set. It
 * holds a searchable combo box over PrimaryParameterList, or an empty column when there is no
 * list, and a date-period picker. OnParametersSet copies the current choices out of Parameters
 * into two private fields that the render tree binds to. When the user picks a value, the handlers
 * write it back into the same Parameters object and raise ParametersChanged so the parent sees the
 * change.
 */
using System.Threading.Tasks;
using DevExpress.Blazor;
using Master.Pages.MonitoringModels;
using Master.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.Extensions.Localization;
using EVVIVIO.Master.Common.Models.BlazorModels;
using EVVIVIO.Master.Common.ViewModels.BlazorComponents;

namespace Master.Pages.MonitoringComponents;

public class MonitoringBlock : ComponentBase
{
    /// <summary>
    /// Resolved by dependency injection; it supplies the tooltip texts and the combo box button
    /// tooltip through resource keys.
    /// </summary>
    [Inject] private IStringLocalizer<SharedResource> Localizer { get; set; } = null!;

    [Parameter] [EditorRequired] public string Title { get; set; } = null!;
    [Parameter] public string Link { get; set; } = "#";
    [Parameter] public string? Description { get; set; }
    [Parameter] public bool ShowFilters { get; set; } = true;
    [Parameter] public WidgetParameters? Parameters { get; set; }
    [Parameter] public EventCallback<WidgetParameters> ParametersChanged { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }
    [Parameter] public EventCallback CloseCallback { get; set; }
    [Parameter] public EventCallback AddCallback { get; set; }
    [Parameter] public ParameterList? PrimaryParameterList { get; set; }
    [Inject] private IFileVersionProvider FileVersionProvider { get; set; } = null!;

    private int PrimaryParameterValue;
    private DatePeriod DatePeriodParameterValue;

    /// <summary>
    /// Runs before every render that follows a parameter change, so the local filter values always
    /// start again from what the parent passed in. Any local choice the parent did not store back
    /// into Parameters is lost on the next parent render.
    /// </summary>
    protected override void OnParametersSet()
    {
        // When Parameters or its primary value is null, the cast gives null and -1 is used. The
        // combo box then gets a value that no item Id is expected to match.
        PrimaryParameterValue = (int?)Parameters?.PrimaryParameter ?? -1;
        DatePeriodParameterValue = HtmlHelpers.DataHelper.GetDatePeriodById(Parameters?.DatePeriodParameter);
    }

    /// <summary>
    /// This handler is wired only inside the filter row, and that row is built only when Parameters
    /// is not null, which backs the null-forgiving operator below. The field is updated first so
    /// this component's own re-render shows the new value even before the parent responds.
    /// </summary>
    private async Task OnPrimaryParameterChanged(int val)
    {
        PrimaryParameterValue = val;
        Parameters!.PrimaryParameter = val;
        await ParametersChanged.InvokeAsync(Parameters);
    }

    /// <summary>
    /// The DatePeriod object itself is kept for display, but only its Period is stored in
    /// Parameters. OnParametersSet later rebuilds the object from that stored id.
    /// </summary>
    private async Task OnDatePeriodParameterChanged(DatePeriod val)
    {
        DatePeriodParameterValue = val;
        Parameters!.DatePeriodParameter = val.Period;
        await ParametersChanged.InvokeAsync(Parameters);
    }

    /// <summary>
    /// Blazor compares trees between renders using the sequence numbers, so each number must stay
    /// fixed to its place in the code and must not depend on the data. Every OpenElement or
    /// OpenComponent must be matched by a Close in the same order.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "monitoring-block");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "monitoring-block-header");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "row align-items-start justify-content-between");

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "col-9 p-0  monitoring-block-title");
        // An empty Link renders the title as plain text. The default "#" still produces an anchor.
        if (!string.IsNullOrEmpty(Link))
        {
            builder.OpenElement(8, "a");
            builder.AddAttribute(9, "href", Link);
            builder.AddContent(10, Title);
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(11, "span");
            builder.AddContent(12, Title);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(13, "\n            ");

        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "col-3 p-1 monitoring-block-header-buttons");

        builder.OpenElement(16, "span");
        // Passing this as the receiver makes the component re-render after the parent's callback
        // finishes. The parameterless callback is adapted so it can take the click's
        // MouseEventArgs.
        builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddCallback));
        builder.AddAttribute(18, "class", "monitoring-block-header-add");
        builder.AddAttribute(19, "title", Localizer["CloneWidget"].Value);
        builder.AddMarkupContent(20, "<i class=\"bi bi-copy\"></i>");
        builder.CloseElement();
        builder.AddMarkupContent(21, "\n                ");

        builder.OpenElement(22, "span");
        builder.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseCallback));
        builder.AddAttribute(24, "class", "monitoring-block-header-close");
        builder.AddAttribute(25, "title", Localizer["CloseWidget"].Value);
        builder.AddMarkupContent(26, "<i class=\"bi bi-x-circle-fill\"></i>");
        builder.CloseElement();

        builder.CloseElement();
        // The two closes end the row and the header-buttons column, in that order. The header div
        // stays open so the description and filters render inside it.
        builder.CloseElement();

        // Only null hides the description; an empty string still renders an empty description
        // column.
        if (Description != null)
        {
            builder.OpenElement(27, "div");
            builder.AddAttribute(28, "class", "col-11 p-0  monitoring-block-description");
            if (!string.IsNullOrEmpty(Link))
            {
                builder.OpenElement(29, "span");
                builder.AddAttribute(30, "href", Link);
                builder.AddContent(31, Description);
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(32, "span");
                builder.AddContent(33, Description);
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        // Both conditions are needed. Without Parameters, the change handlers would have no object
        // to write into.
        if (ShowFilters && Parameters != null)
        {
            builder.OpenElement(34, "div");
            builder.AddAttribute(35, "class", "row");

            if (PrimaryParameterList != null)
            {
                // This template is invoked by the combo box for each item and shows only the
                // item's Name. Its sequence numbers belong to the inner builder, separate from the
                // outer tree.
                RenderFragment<ComboBoxItem> itemTemplate = item => itemBuilder =>
                {
                    itemBuilder.OpenElement(48, "div");
                    itemBuilder.AddAttribute(49, "class", "monitoring-combobox-item-template ");
                    itemBuilder.OpenElement(50, "div");
                    itemBuilder.AddAttribute(51, "class", "combobox-item-template-text");
                    itemBuilder.OpenElement(52, "span");
                    itemBuilder.AddContent(53, item.Name);
                    itemBuilder.CloseElement();
                    itemBuilder.CloseElement();
                    itemBuilder.CloseElement();
                };

                // It replaces the combo box's built-in drop-down button (turned off below) with
                // one placed on the left, with its own CSS class and a localized tooltip.
                RenderFragment buttons = buttonsBuilder =>
                {
                    buttonsBuilder.OpenComponent<DxComboBoxDropDownButton>(55);
                    buttonsBuilder.AddComponentParameter(56, "Position", EditorButtonPosition.Left);
                    buttonsBuilder.AddComponentParameter(57, "CssClass", "monitoring-primary-parameter-dropdown");
                    buttonsBuilder.AddComponentParameter(58, "Tooltip", Localizer["SelectFilteringItem"].Value);
                    buttonsBuilder.CloseComponent();
                };

                builder.OpenElement(36, "div");
                builder.AddAttribute(37, "class", "col p-0");
                // Items are matched by their Id property, so Value and ValueChanged carry
                // integers, while the Name property is shown and searched with a contains match.
                builder.OpenComponent<DxComboBox<ComboBoxItem, int>>(38);
                builder.AddComponentParameter(39, "Data", PrimaryParameterList.Items);
                builder.AddComponentParameter(40, "Value", PrimaryParameterValue);
                builder.AddComponentParameter(41, "ValueChanged", EventCallback.Factory.Create<int>(this, OnPrimaryParameterChanged));
                builder.AddComponentParameter(42, "FilteringMode", DataGridFilteringMode.Contains);
                builder.AddComponentParameter(43, "TextFieldName", "Name");
                builder.AddComponentParameter(44, "ValueFieldName", "Id");
                builder.AddComponentParameter(45, "CssClass", "primary-parameter-input");
                builder.AddComponentParameter(46, "ShowDropDownButton", false);
                builder.AddAttribute(47, "ItemTemplate", itemTemplate);
                builder.AddAttribute(54, "Buttons", buttons);
                builder.CloseComponent();
                builder.CloseElement();
            }
            else
            {
                // This empty column keeps the date picker in the same position when there is no
                // primary list.
                builder.AddMarkupContent(59, "<div class=\"col p-0\"></div>");
            }

            builder.OpenElement(60, "div");
            builder.AddAttribute(61, "class", "col-auto p-0");
            builder.OpenComponent<DatePeriodComboBoxComponent>(62);
            builder.AddComponentParameter(63, "CssClass", "primary-parameter-input");
            // The item list is rebuilt by this call on every render of the block.
            builder.AddComponentParameter(64, "Items", HtmlHelpers.DataHelper.CreateDatePeriodComboBoxData());
            builder.AddComponentParameter(65, "SelectedDatePeriod", DatePeriodParameterValue);
            builder.AddComponentParameter(66, "ValueChanged", EventCallback.Factory.Create<DatePeriod>(this, OnDatePeriodParameterChanged));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
        }

        // Closes the header; ChildContent then renders inside the outer block, below the header.
        builder.CloseElement();
        builder.AddMarkupContent(67, "\n    ");
        builder.AddContent(68, ChildContent);
        builder.CloseElement();
    }
}
