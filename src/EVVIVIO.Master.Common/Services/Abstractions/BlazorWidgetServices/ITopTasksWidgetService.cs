using EVVIVIO.Master.Common.Models.BlazorModels;
using EVVIVIO.Master.Common.ViewModels.BlazorComponents;

namespace EVVIVIO.Master.Common.Services.Abstractions.BlazorWidgetServices;

public interface ITopTasksWidgetService
{
    /// <summary>
    /// The work definitions started most often in the period, at most <paramref name="count"/>.
    /// </summary>
    Task<IEnumerable<TopTasksWidgetModel>> GetTopTasksDataAsync(DatePeriod period, int count, CancellationToken cancellationToken);
}
