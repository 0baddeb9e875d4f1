/*
 * Data carriers for the monitoring panel: refresh interval choices, and the message pairing a
 * widget instance with its changed parameters.
 */
namespace Master.Pages.MonitoringModels;

public class RefreshListitem
{
    public string Name { get; init; }
    public int ValueSec { get; init; }

    public RefreshListitem(string name, int value)
    {
        Name = name;
        ValueSec = value;
    }
}

public class ParameterChangedMessage
{
    public ParameterChangedMessage(Guid widgetInstanceId, WidgetParameters parameters)
    {
        WidgetInstanceId = widgetInstanceId;
        Parameters = parameters;
    }

    /// <summary>
    /// Identifies which widget instance on the panel the parameters belong to.
    /// </summary>
    public Guid WidgetInstanceId { get; set; }
    public WidgetParameters Parameters { get; set; }
}
