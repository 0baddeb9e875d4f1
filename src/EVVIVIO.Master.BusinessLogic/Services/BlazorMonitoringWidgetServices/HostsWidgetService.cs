/*
 * Supplies the hosts widget with two pairs of numbers: connected hosts against all hosts, and
 * connected agents on hosts against all agents on hosts. Each number comes from its own count
 * query run with the current user, so the two numbers of a pair can come from slightly different
 * moments.
 */
using EVVIVIO.Master.Common.Constants;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.Services.Abstractions.BlazorWidgetServices;
using EVVIVIO.Master.Common.ViewModels.BlazorComponents;
using Microsoft.Extensions.Localization;
using Host = EVVIVIO.Master.Common.Models.Entities.Host;

namespace EVVIVIO.Master.BusinessLogic.Services.BlazorMonitoringWidgetServices;

/// <summary>
/// Connected hosts and the connected agents of hosts, of those the user may see.
/// </summary>
public class HostsWidgetService : IHostsWidgetService
{
    private readonly IMasterDatabaseFactory _database;
    private readonly IMasterUser _user;

    public HostsWidgetService(IMasterDatabaseFactory database, IMasterUser user)
    {
        _database = database;
        _user = user;
    }

    public IStringLocalizer Localizer { get; set; } = null!;

    /// <summary>
    /// A host counts as connected while it has a connection id.
    /// </summary>
    public async Task<MonitoringDataItem> GetHostsInfoConnectedData(CancellationToken cancellationToken) => new()
    {
        Label = Localizer.Label("Connected"),
        Value = await _database.CountAsync<Host>(h => h.ConnectionId != null, _user, cancellationToken),
        Color = MonitoringSectorColor.Green,
        Link = "/Hosts",
    };

    /// <summary>
    /// Every host counts here, connected or not.
    /// </summary>
    public Task<int> GetHostsInfoTotalCount(CancellationToken cancellationToken) =>
        _database.CountAsync<Host>(_ => true, _user, cancellationToken);

    /// <summary>
    /// Only agents that are not deleted and belong to a host count; GetHostsInfoTotalAgentsCount
    /// uses the same filter without the state check.
    /// </summary>
    public async Task<MonitoringDataItem> GetHostsInfoConnectedAgentsData(CancellationToken cancellationToken) => new()
    {
        Label = Localizer.Label("Connected"),
        Value = await _database.CountAsync<Agent>(a => !a.IsDeleted && a.HostId != null && a.State == AgentState.Connected, _user, cancellationToken),
        Color = MonitoringSectorColor.Green,
        Link = "/Hosts",
    };

    public Task<int> GetHostsInfoTotalAgentsCount(CancellationToken cancellationToken) =>
        _database.CountAsync<Agent>(a => !a.IsDeleted && a.HostId != null, _user, cancellationToken);
}
