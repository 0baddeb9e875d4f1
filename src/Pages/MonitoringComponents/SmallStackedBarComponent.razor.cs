/*
 * Renders a compact card with a title (a link unless Link is empty) and a horizontal two-segment
 * bar showing DataItem.Value as a share of TotalCount. The first segment uses the item's colour,
 * and a gray segment fills the rest of the bar. Under the bar, a line shows the localized label,
 * the value in the item's colour, "of", and the total. While DataItem is null, only a wait
 * indicator is shown in the body.
 */
using System.Drawing;
using System.Text;
using System.Threading.Tasks;
using DevExpress.Blazor;
using Master.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.Extensions.Localization;
using EVVIVIO.Master.Common.Constants;
using EVVIVIO.Master.Common.Extensions;
using EVVIVIO.Master.Common.ViewModels.BlazorComponents;

namespace Master.Pages.MonitoringComponents;

public class SmallStackedBarComponent : ComponentBase
{
    [Inject] private IStringLocalizer<SharedResource> Localizer { get; set; } = null!;
    [Inject] private IFileVersionProvider FileVersionProvider { get; set; } = null!;

    [Parameter] public string Title { get; set; } = "";
    [Parameter] public string Link { get; set; } = "#";
    [Parameter] public MonitoringDataItem DataItem { get; set; } = null!;
    [Parameter] public int TotalCount { get; set; }

    /// <summary>
    /// It is another name for TotalCount and is shown as the total in the summary line.
    /// </summary>
    private int DataSum => TotalCount;

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();
    }

    /// <summary>
    /// The sequence numbers are fixed per position in the code so Blazor can diff renders. Nested
    /// fragments have their own builders, so their numbers only need to stay stable within each
    /// fragment.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "monitoring-small-stackedbar");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "monitoring-small-block-header");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "row align-items-center justify-content-between");
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "col-12 p-0  monitoring-block-title");
        if (!string.IsNullOrEmpty(Link))
        {
            builder.OpenElement(8, "a");
            builder.AddAttribute(9, "href", Link);
            builder.AddContent(10, Title);
            builder.CloseElement();
        }
        else
        {
            // Unlike the link branch, plain title text is added straight into the title column,
            // with no wrapping element.
            builder.AddContent(11, Title);
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(12, "\n\n    ");

        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "monitoring-small-stacked-block-body");

        // A null DataItem is treated as still loading. The bar and summary need its Value, Color
        // and Label.
        if (DataItem == null)
        {
            builder.OpenComponent<DxWaitIndicator>(15);
            builder.AddComponentParameter(16, "Visible", true);
            builder.AddComponentParameter(17, "CssClass", "m-auto");
            builder.AddComponentParameter(18, "AnimationType", WaitIndicatorAnimationType.Dots);
            builder.CloseComponent();
        }
        else
        {
            RenderFragment items = itemsBuilder =>
            {
                // With a zero total, no percentages are computed. The bar becomes one full-width
                // segment with its own CSS class.
                if (DataItem == null || TotalCount == 0)
                {
                    itemsBuilder.OpenComponent<DxStackLayoutItem>(23);
                    itemsBuilder.AddComponentParameter(24, "Length", "100%");
                    itemsBuilder.AddComponentParameter(25, "CssClass", "monitor-stackedbar-bar-full");
                    itemsBuilder.CloseComponent();
                    return;
                }

                // The coloured segment always gets the first-block class. It also gets the
                // last-block class when it covers the whole bar, for example when Value 50 equals
                // TotalCount 50, so it can be styled as the only segment.
                StringBuilder blockStyle = new("monitor-stackedbar-first-block");
                string backgroundStyle = "height: 100%; background-color:" + ColorTranslator.ToHtml(DataItem.Color);
                if (DataItem.Value == TotalCount)
                {
                    blockStyle.Append(" monitor-stackedbar-last-block");
                }

                itemsBuilder.OpenComponent<DxStackLayoutItem>(26);
                // The width comes from ToPercentOfValue(Value, TotalCount). For Value 30 and
                // TotalCount 120, the arguments are 30 and 120.
                itemsBuilder.AddComponentParameter(27, "Length", $"{DataItem.Value.ToPercentOfValue(TotalCount)}%");
                itemsBuilder.AddAttribute(28, "Template", (RenderFragment)(templateBuilder =>
                {
                    templateBuilder.OpenElement(29, "div");
                    templateBuilder.AddAttribute(30, "style", backgroundStyle);
                    templateBuilder.AddAttribute(31, "class", blockStyle);
                    templateBuilder.CloseElement();
                }));
                itemsBuilder.CloseComponent();

                // The gray remainder always gets the last-block class. It gets the first-block
                // class only when Value is 0, because the coloured segment then has no width and
                // gray starts the bar.
                StringBuilder blockStyleGray = new();
                string backgroundStyleGray = "height: 100%; background-color:" + ColorTranslator.ToHtml(MonitoringSectorColor.Gray);
                if (DataItem.Value == 0)
                {
                    blockStyleGray.Append(" monitor-stackedbar-first-block");
                }

                blockStyleGray.Append(" monitor-stackedbar-last-block");

                itemsBuilder.OpenComponent<DxStackLayoutItem>(32);
                // The remainder is TotalCount minus Value. For example, 120 − 30 gives
                // ToPercentOfValue(90, 120), so the two segments together match the total.
                itemsBuilder.AddComponentParameter(33, "Length", $"{MonitoringExtensions.ToPercentOfValue(TotalCount - DataItem.Value, TotalCount)}%");
                itemsBuilder.AddAttribute(34, "Template", (RenderFragment)(templateBuilder =>
                {
                    templateBuilder.OpenElement(35, "div");
                    templateBuilder.AddAttribute(36, "style", backgroundStyleGray);
                    templateBuilder.AddAttribute(37, "class", blockStyleGray);
                    templateBuilder.CloseElement();
                }));
                itemsBuilder.CloseComponent();
            };

            builder.OpenComponent<DxStackLayout>(19);
            builder.AddComponentParameter(20, "ItemContainerCssClass", "monitor-stackedbar-bar");
            builder.AddComponentParameter(21, "Orientation", Orientation.Horizontal);
            builder.AddAttribute(22, "Items", items);
            builder.CloseComponent();

            builder.OpenElement(38, "div");
            builder.AddAttribute(39, "class", "row mt-2 align-items-center justify-content-between");

            builder.OpenElement(40, "div");
            builder.OpenElement(41, "span");
            builder.AddAttribute(42, "class", "monitor-small-stackedbar-total-label");
            // DataItem.Label is used as a resource key, so the text shown is its localized form,
            // followed by a colon.
            builder.AddContent(43, Localizer[DataItem.Label].Value);
            builder.AddContent(44, ":");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(45, "\n                ");

            builder.OpenElement(46, "div");
            builder.OpenElement(47, "span");
            builder.AddAttribute(48, "class", "monitor-small-stackedbar-count");
            // The count uses the same colour as the bar segment, which links the number to its
            // segment.
            builder.AddAttribute(49, "style", "color:" + ColorTranslator.ToHtml(DataItem.Color));
            builder.AddContent(50, DataItem.Value);
            builder.CloseElement();
            builder.AddMarkupContent(51, "\n                    ");
            builder.OpenElement(52, "span");
            builder.AddAttribute(53, "class", "monitor-small-stackedbar-total-label");
            builder.AddContent(54, Localizer["of"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(55, "\n                    ");
            builder.OpenElement(56, "span");
            builder.AddAttribute(57, "class", "monitor-small-stackedbar-count");
            builder.AddContent(58, DataSum);
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
    }
}
