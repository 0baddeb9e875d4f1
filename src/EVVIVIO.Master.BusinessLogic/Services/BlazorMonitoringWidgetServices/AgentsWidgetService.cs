/*
 * Counts the agents returned for the current user into four chart items: working, free,
 * reconnecting and disconnected. One query loads the state, action and a busy flag of every agent
 * that is not deleted. The counting happens in memory, and each item gets a localized label, a
 * colour and a link to the agents page.
 */
using EVVIVIO.Master.Common.Constants;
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
/// The agents the user may see by state: working, free, waiting for their reconnection, offline.
/// </summary>
public class AgentsWidgetService : IAgentsWidgetService
{
    private readonly IMasterDatabaseFactory _database;
    private readonly IMasterUser _user;

    public AgentsWidgetService(IMasterDatabaseFactory database, IMasterUser user)
    {
        _database = database;
        _user = user;
    }

    /// <summary>
    /// Set by the caller before use; while it is null, Label falls back to the raw keys.
    /// </summary>
    public IStringLocalizer Localizer { get; set; } = null!;

    public async Task<IEnumerable<MonitoringDataItem>> GetAgentsCurrentStateDataAsync(CancellationToken cancellationToken)
    {
        // Rows come back as an anonymous type and become tuples in memory, because EF Core does
        // not translate tuple construction into SQL. An agent is busy when it has a current work
        // item.
        var agents = await _database.QueryAsync<Agent, List<(AgentState State, AgentAction? Action, bool Busy)>>(async q =>
            (await q.Where(a => !a.IsDeleted).Select(a => new { a.State, a.Action, Busy = a.CurrentWorkItemId != null }).ToListAsync(cancellationToken))
            .Select(a => (a.State, a.Action, a.Busy)).ToList(), user: _user, cancellationToken: cancellationToken);
        // Reconnecting is counted whatever the state, and connected agents leave it out, so no
        // agent is counted twice.
        var reconnecting = agents.Count(a => a.Action == AgentAction.Reconnecting);
        var connected = agents.Where(a => a.State == AgentState.Connected && a.Action != AgentAction.Reconnecting).ToList();
        // Example: 10 agents, 2 reconnecting and 5 other connected, 3 of them busy, give Working
        // 3, Free 2, Reconnecting 2 and Disconnected 10 - 5 - 2 = 3; the four values always sum to
        // the total.
        return
        [
            Item("Working", connected.Count(a => a.Busy), MonitoringSectorColor.Violet),
            Item("Free", connected.Count(a => !a.Busy), MonitoringSectorColor.Green),
            Item("Reconnecting", reconnecting, MonitoringSectorColor.Orchid),
            Item("Disconnected", agents.Count - connected.Count - reconnecting, MonitoringSectorColor.Gray),
        ];
    }

    private MonitoringDataItem Item(string key, int value, System.Drawing.Color color) =>
        new() { Label = Localizer.Label(key), Value = value, Color = color, Link = "/Agents" };
}
