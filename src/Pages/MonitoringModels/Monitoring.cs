/*
 * Describes widgets on a monitoring page. A widget kind has a GUID parsed from a string and is
 * bound to the component type that renders it. A placed instance gets its own new GUID and a bag
 * of parameters, and refers back to its kind through WidgetId.
 */
using EVVIVIO.Master.Common.ViewModels.BlazorComponents;

namespace Master.Pages.MonitoringModels
{
    public class Monitoring
    {
        public record WidgetInstanceItem
        {
            public WidgetInstanceItem(Guid widgetId)
            {
                // A new InstanceId on every construction keeps two placements of the same widget
                // distinct.
                InstanceId = Guid.NewGuid();
                WidgetId = widgetId;
                Parameters = new WidgetParameters();
            }

            public Guid InstanceId { get; init; }
            public Guid WidgetId { get; init; }
            public WidgetParameters Parameters { get; set; }
        }
    }

    public class WidgetParameters
    {
        // specific parameters storage what can be used by different widgets
        // (not all widgets can use all parameters)
        public long PrimaryParameter { get; set; } = -1;
        /// <summary>
        /// -1 is the default for each numeric parameter.
        /// </summary>
        public int SecondaryParameter { get; set; } = -1;
        public int RefreshParameter { get; set; } = -1;
        public bool ShowLinkInLegend { get; set; } = false;
        public DatePeriodEnum DatePeriodParameter { get; set; }
    }

    public record WidgetItem
    {
        public WidgetItem(string id, Type widgetClassType, WidgetType widgetType)
        {
            // Guid.Parse throws a FormatException for a malformed id, so a bad id fails when the
            // item is built.
            Id = Guid.Parse(id);
            WidgetClassType = widgetClassType;
            WidgetViewType = widgetType;
        }

        public Guid Id { get; set; }
        public Type WidgetClassType { get; set; }
        public WidgetType WidgetViewType { get; set; }

        /// <summary>
        /// Resource key for the widget's display name; a class named ChartWidget yields
        /// "ChartWidgetName".
        /// </summary>
        public string NameLocalizerAtt => WidgetClassType.Name + "Name";
    }
}
