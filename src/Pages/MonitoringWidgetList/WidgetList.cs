/*
 * Holds a fixed registry of monitoring widgets and answers lookups against it. Each entry pairs an
 * id with the component type to render and a view kind. The donut and stripe getters filter by
 * view kind and keep array order, and the id lookup maps a stored widget id back to its component
 * type.
 */
using Master.Pages.MonitoringModels;
using Master.Pages.MonitoringWidgets;

namespace Master.Pages.MonitoringWidgetList;

public static class WidgetList
{
    /// <summary>
    /// Ids must stay unique, because the lookup takes the first match. They must also stay stable,
    /// because they are what identifies a widget later.
    /// </summary>
    private static readonly WidgetItem[] Widgets = 
    [
        new (id: "778C0B56-73F8-4352-8682-26AC00664E93", widgetClassType: typeof(AgentsDonutWidget), widgetType: WidgetType.DonutWidget),
        new (id: "9663434C-A4AA-4046-85E6-2779DFA42809", widgetClassType: typeof(TasksDonutWidget), widgetType: WidgetType.DonutWidget),
        new (id: "4A072BEB-70C7-4E06-B376-6616ADF46CB1", widgetClassType: typeof(ProcessesDonutWidget), widgetType: WidgetType.DonutWidget),
        new (id: "D48C4EED-049C-46BF-8487-C6F53DD45C37", widgetClassType: typeof(LicensesDonutWidget), widgetType: WidgetType.DonutWidget),
        
        new (id: "4B5B29FF-7393-47CE-AC3A-A4729F3FD814", widgetClassType: typeof(TasksStripeWidget), widgetType: WidgetType.StripeWidget),
        new (id: "BB690FDD-A751-4221-B1A5-D3BAF57E847B", widgetClassType: typeof(DataQueuesStripeWidget), widgetType: WidgetType.StripeWidget),
        new (id: "8B08DE4E-6C99-4079-A643-4D4E9F0468E4", widgetClassType: typeof(TaskQueuesStripeWidget), widgetType: WidgetType.StripeWidget),
        new (id: "66E526E6-6095-475F-B3FB-04A62A88DE62", widgetClassType: typeof(FinishedTasksStripeWidget), widgetType: WidgetType.StripeWidget),
        
    ];

    public static IEnumerable<WidgetItem> GetDonutWidgetList()
    {
        // Where is deferred, so the filter runs again each time the result is enumerated.
        var widgets = Widgets.Where(w => w.WidgetViewType == WidgetType.DonutWidget);
        return widgets;
    }

    public static IEnumerable<WidgetItem> GetStripeWidgetList()
    {
        var widgets = Widgets.Where(w => w.WidgetViewType == WidgetType.StripeWidget);
        return widgets;
    }

    public static Type? GetWidgetClassTypeById(Guid id)
    {
        // Returns null when no entry has this id, so callers must handle an unknown widget.
        var widget = Widgets.FirstOrDefault(w => w.Id == id);
        return widget?.WidgetClassType;
    }
}
