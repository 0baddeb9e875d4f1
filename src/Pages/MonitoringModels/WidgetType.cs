/*
 * Two monitoring widget kinds, with DonutWidget as zero, the default.
 */
namespace Master.Pages.MonitoringModels
{
    public enum WidgetType
    {
        DonutWidget,
        StripeWidget
    }
}
