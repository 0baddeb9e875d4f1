using EVVIVIO.Master.Common.Models.BlazorModels;
using EVVIVIO.Master.Common.ViewModels.BlazorComponents;
using Microsoft.Extensions.Localization;

namespace EVVIVIO.Master.Common.Services.Abstractions.BlazorWidgetServices;

public interface IFinishedTasksStripeWidgetService
{
    /// <summary>
    /// Localizes the labels of the data; set by the widget before loading.
    /// </summary>
    IStringLocalizer Localizer { get; set; }

    /// <summary>
    /// The tasks to choose from in the widget's filter.
    /// </summary>
    Task<ParameterList> GetTaskListAsync(CancellationToken cancellationToken);

    /// <param name="taskId">The chosen task, or -1 for all.</param>
    Task<IEnumerable<MonitoringDataItem>> GetFinishedTasksStatDataAsync(DatePeriod period, long taskId, CancellationToken cancellationToken);
}
