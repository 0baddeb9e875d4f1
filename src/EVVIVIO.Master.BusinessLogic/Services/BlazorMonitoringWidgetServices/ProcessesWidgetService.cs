/*
 * Counts the workflow schemas that are not deleted by the status of their last run and returns one
 * item per entry of States. Only the last-status column is loaded, and the counting is done in
 * memory, once for each listed state.
 */
using EVVIVIO.Master.Common.Constants;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Services.Abstractions.BlazorWidgetServices;
using EVVIVIO.Master.Common.ViewModels.BlazorComponents;
using EVVIVIO.Master.Workflows.Contracts.Models;
using EVVIVIO.Master.Workflows.Core.Data.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;

namespace EVVIVIO.Master.BusinessLogic.Services.BlazorMonitoringWidgetServices;

/// <summary>
/// The workflows the user may see by the state of their last run (the states the workflow engine
/// writes); a workflow never run counts as ready.
/// </summary>
public class ProcessesWidgetService : IProcessesWidgetService
{
    /// <summary>
    /// Sets the order and colour of the items, with Stopped and Ready sharing gray. A status
    /// missing from this list is counted in no item.
    /// </summary>
    private static readonly (WorkflowStatuses Status, System.Drawing.Color Color)[] States =
    [
        (WorkflowStatuses.Executing, MonitoringSectorColor.Violet),
        (WorkflowStatuses.Success, MonitoringSectorColor.Green),
        (WorkflowStatuses.Failure, MonitoringSectorColor.Orchid),
        (WorkflowStatuses.Stopped, MonitoringSectorColor.Gray),
        (WorkflowStatuses.Ready, MonitoringSectorColor.Gray),
    ];

    private readonly IMasterDatabaseFactory _database;
    private readonly IMasterUser _user;

    public ProcessesWidgetService(IMasterDatabaseFactory database, IMasterUser user)
    {
        _database = database;
        _user = user;
    }

    public IStringLocalizer Localizer { get; set; } = null!;

    public async Task<IEnumerable<MonitoringDataItem>> GetProcessesCurrentStateDataAsync(CancellationToken cancellationToken)
    {
        var statuses = await _database.QueryAsync<WorkflowSchema, List<WorkflowStatuses?>>(q => q
            .Where(s => !s.IsDeleted).Select(s => s.LastStatus).ToListAsync(cancellationToken), user: _user, cancellationToken: cancellationToken);
        // A schema with no last status counts as Ready. Example: statuses [Success, null, Failure,
        // null] give Success 1, Failure 1, Ready 2 and 0 for the other states.
        return States.Select(s => new MonitoringDataItem
        {
            Label = Localizer.Label(s.Status.ToString()),
            Value = statuses.Count(v => (v ?? WorkflowStatuses.Ready) == s.Status),
            Color = s.Color,
            Link = "/WorkflowSchemas",
        }).ToList();
    }
}
