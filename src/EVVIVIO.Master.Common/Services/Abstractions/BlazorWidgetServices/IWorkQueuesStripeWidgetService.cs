using Microsoft.Extensions.Localization;
using EVVIVIO.Master.Common.Models.BlazorModels;
using EVVIVIO.Master.Common.ViewModels.BlazorComponents;

namespace EVVIVIO.Master.Common.Services.Abstractions.BlazorWidgetServices;

public interface IWorkQueuesStripeWidgetService
{
    /// <summary>
    /// Localizer of the widget, for the legend texts.
    /// </summary>
    IStringLocalizer Localizer { get; set; }

    /// <summary>
    /// The work queues the widget can show, as its primary parameter choices.
    /// </summary>
    Task<ParameterList> GetWorkQueueListAsync(CancellationToken cancellationToken);

    Task<IEnumerable<MonitoringDataItem>> GetWorkQueuesStatDataAsync(DatePeriod period, long primaryParameter, bool showLinkInLegend, CancellationToken cancellationToken);
}
