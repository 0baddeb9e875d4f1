/*
 * Counts the work items still open, those in New, InDeploy or InWork, for the donut widget. The
 * query is narrowed to the user's access groups by Visible and grouped by status in the database.
 * WidgetData.ByStatus then gives one item per status of Current, in that order, with 0 for a
 * status that was not found.
 */
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.Services.Abstractions.BlazorWidgetServices;
using EVVIVIO.Master.Common.ViewModels.BlazorComponents;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;

namespace EVVIVIO.Master.BusinessLogic.Services.BlazorMonitoringWidgetServices;

/// <summary>
/// The work items not yet finished, of the work definitions the user may see, by status.
/// </summary>
public class TasksDonutWidgetService : ITasksDonutWidgetService
{
    /// <summary>
    /// Also sets the order of the items; ColorOf paints New gray and the two running states violet.
    /// </summary>
    private static readonly WorkStatus[] Current = [WorkStatus.New, WorkStatus.InDeploy, WorkStatus.InWork];

    private readonly IMasterDatabaseFactory _database;
    private readonly IMasterUser _user;

    public TasksDonutWidgetService(IMasterDatabaseFactory database, IMasterUser user)
    {
        _database = database;
        _user = user;
    }

    public IStringLocalizer Localizer { get; set; } = null!;

    public async Task<IEnumerable<MonitoringDataItem>> GetTasksCurrentStateDataAsync(CancellationToken cancellationToken)
    {
        var groups = await _user.GroupsAsync();
        var counts = await _database.QueryAsync<WorkItem, Dictionary<WorkStatus, int>>(q => q.Visible(groups)
            .Where(w => Current.Contains(w.WorkStatus)).GroupBy(w => w.WorkStatus).Select(g => new { g.Key, Count = g.Count() })
            .ToDictionaryAsync(g => g.Key, g => g.Count, cancellationToken), cancellationToken: cancellationToken);
        return Localizer.ByStatus(counts, Current, "/WorkItems");
    }
}
