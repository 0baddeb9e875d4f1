/*
 * Renders a donut chart from monitoring items that each carry a label, an integer value, a color
 * and an optional link. The pie chart draws one slice per label and sums the values of items that
 * share a label. PreparePointColor then colors each slice from the first item behind it. The
 * legend shows each label, turned into a link that opens in a new tab when the matching item has a
 * non-empty Link. Tooltips show the slice label, and a hidden element before the chart holds the
 * total of all values.
 */
using System.Linq.Expressions;
using DevExpress.Blazor;
using Master.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using EVVIVIO.Master.Common.ViewModels.BlazorComponents;

namespace Master.Pages.MonitoringComponents
{
    public class DonutComponent : ComponentBase
    {
        /// <summary>
        /// The center label tolerates a null value, but the legend template reads it with the
        /// null-forgiving operator, relying on legend entries existing only when there is data to
        /// chart.
        /// </summary>
        [Parameter, EditorRequired]
        public IEnumerable<MonitoringDataItem>? Data { get; set; }

        protected override Task OnAfterRenderAsync(bool firstRender)
        {
            return base.OnAfterRenderAsync(firstRender);
        }

        /// <summary>
        /// The chart calls this once per point; the color comes from the first data item behind the
        /// point. Because equal labels are summed into one point, items ("A", 3, red) and ("A", 2,
        /// blue) give a single slice of 5 drawn in red.
        /// </summary>
        protected void PreparePointColor(ChartSeriesPointCustomizationSettings pointSettings)
        {
            var data = (MonitoringDataItem)pointSettings.Point.DataItems.First();
            pointSettings.PointAppearance.Color = data.Color;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "monitoring-donut monitoring-block-body");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "monitoring-donut-center-label");
            builder.AddAttribute(4, "style", "display:none;");
            // Total of all values, for example 3 + 5 + 2 gives 10; when Data is null the content
            // is null and nothing is written, and the inline display:none keeps the element hidden
            // either way.
            builder.AddContent(5, Data?.Sum(d => d.Value));
            builder.CloseElement();

            builder.OpenComponent<DxPieChart<MonitoringDataItem>>(6);
            builder.AddAttribute(7, "Data", Data);
            // Together with Diameter 1, lets the pie fill the space it is given; InnerDiameter 0.8
            // cuts out the middle to form a thin ring.
            builder.AddAttribute(8, "MinDiameter", 1d);
            builder.AddAttribute(9, "Diameter", (double?)1);
            builder.AddAttribute(10, "InnerDiameter", 0.8);
            builder.AddAttribute(11, "LabelOverlap", PieChartLabelOverlap.None);
            builder.AddAttribute(12, "Width", "100%");
            builder.AddAttribute(13, "Height", "100%");
            builder.AddAttribute(14, "CustomizeSeriesPoint", new Action<ChartSeriesPointCustomizationSettings>(PreparePointColor));
            builder.AddAttribute(15, "ChildContent", (RenderFragment)(chartBuilder =>
            {
                chartBuilder.OpenComponent<DxPieChartSeries<MonitoringDataItem, string, int>>(16);
                chartBuilder.AddAttribute(17, "ArgumentField", (Expression<Func<MonitoringDataItem, string>>)(i => i.Label));
                chartBuilder.AddAttribute(18, "ValueField", (Expression<Func<MonitoringDataItem, int>>)(i => i.Value));
                // Enumerable.Sum merges the values of items with the same argument into one point,
                // which is what makes repeated labels add up.
                chartBuilder.AddAttribute(19, "SummaryMethod", (Func<IEnumerable<int>, int>)Enumerable.Sum);
                chartBuilder.AddAttribute(20, "ChildContent", (RenderFragment)(seriesBuilder =>
                {
                    seriesBuilder.OpenComponent<DxChartSeriesLegendItem>(21);
                    seriesBuilder.AddAttribute(22, "TextTemplate", (RenderFragment<string>)(text => legendBuilder =>
                    {
                        // Legend text is the argument label, so the item is found by label; with
                        // duplicate labels the first match supplies the link, and with no match or
                        // an empty Link the plain text path below is taken.
                        var dataItem = Data!.FirstOrDefault(i => i.Label == text);
                        if (!string.IsNullOrEmpty(dataItem?.Link))
                        {
                            legendBuilder.OpenElement(23, "a");
                            legendBuilder.AddAttribute(24, "href", dataItem.Link);
                            legendBuilder.AddAttribute(25, "target", "_blank");
                            legendBuilder.AddContent(26, text);
                            legendBuilder.CloseElement();
                            // Returning here keeps the plain text below from being added a second
                            // time after the link.
                            return;
                        }

                        legendBuilder.AddContent(27, text);
                    }));
                    seriesBuilder.CloseComponent();

                    seriesBuilder.OpenComponent<DxChartTooltip>(28);
                    seriesBuilder.AddAttribute(29, "Enabled", true);
                    seriesBuilder.AddAttribute(30, "Position", RelativePosition.Outside);
                    seriesBuilder.AddAttribute(31, "ChildContent", (RenderFragment<ChartTooltipData>)(context => tooltipBuilder =>
                    {
                        tooltipBuilder.OpenElement(32, "div");
                        tooltipBuilder.AddAttribute(33, "class", "monitoring-donut-item-tooltip");
                        // Shows the slice's argument, which is its label, not its value.
                        tooltipBuilder.AddContent(34, context.Point.Argument);
                        tooltipBuilder.CloseElement();
                    }));
                    seriesBuilder.CloseComponent();
                }));
                chartBuilder.CloseComponent();

                chartBuilder.OpenComponent<DxChartLegend>(35);
                chartBuilder.AddAttribute(36, "HorizontalAlignment", HorizontalAlignment.Right);
                chartBuilder.AddAttribute(37, "VerticalAlignment", VerticalEdge.Top);
                chartBuilder.AddAttribute(38, "Orientation", Orientation.Vertical);
                chartBuilder.AddAttribute(39, "Position", RelativePosition.Outside);
                chartBuilder.AddAttribute(40, "CssClass", "monitoring-donut-legend");
                chartBuilder.CloseComponent();
            }));
            builder.CloseComponent();

            builder.CloseElement();
        }

        [Inject] 
        private IFileVersionProvider FileVersionProvider { get; set; } = null!;
    }
}
