/*
 * Feeds the work-definition stripe with two results: a name-sorted list of work definitions that
 * are not deleted, for its selector, and counts of visible work items created within a period,
 * grouped by status. Visibility follows the user's access groups through Visible. Every status
 * except None gets an item, in enum order, with 0 where nothing was found.
 */
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models.BlazorModels;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.Services.Abstractions.BlazorWidgetServices;
using EVVIVIO.Master.Common.ViewModels.BlazorComponents;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;

namespace EVVIVIO.Master.BusinessLogic.Services.BlazorMonitoringWidgetServices;

/// <summary>
/// Work items created in the period, of one work definition or of all (-1), by status.
/// </summary>
public class WorkDefinitionsStripeWidgetService : IWorkDefinitionsStripeWidgetService
{
    private readonly IMasterDatabaseFactory _database;
    private readonly IMasterUser _user;

    public WorkDefinitionsStripeWidgetService(IMasterDatabaseFactory database, IMasterUser user)
    {
        _database = database;
        _user = user;
    }

    public IStringLocalizer Localizer { get; set; } = null!;

    public async Task<ParameterList> GetWorkDefinitionListAsync(CancellationToken cancellationToken) =>
        (await _database.QueryAsync<WorkDefinition, List<(long, string)>>(async q =>
            (await q.Where(w => !w.IsDeleted).OrderBy(w => w.Name).Select(w => new { w.Id, w.Name }).ToListAsync(cancellationToken))
            .Select(w => (w.Id, w.Name)).ToList(), user: _user, cancellationToken: cancellationToken)).ToParameters();

    public async Task<IEnumerable<MonitoringDataItem>> GetWorkDefinitionsStatDataAsync(DatePeriod period, long primaryParameter, CancellationToken cancellationToken)
    {
        var since = period.Since();
        var groups = await _user.GroupsAsync();
        // A primaryParameter of -1 takes all work definitions; any other value keeps only the
        // items of that definition.
        var counts = await _database.QueryAsync<WorkItem, Dictionary<WorkStatus, int>>(q => q.Visible(groups)
            .Where(w => w.CreationTime >= since && (primaryParameter == -1 || w.WorkDefinitionId == primaryParameter))
            .GroupBy(w => w.WorkStatus).Select(g => new { g.Key, Count = g.Count() })
            .ToDictionaryAsync(g => g.Key, g => g.Count, cancellationToken), cancellationToken: cancellationToken);
        // The query counts items in status None, but they get no item, so the values can sum to
        // less than the number of items created.
        return Localizer.ByStatus(counts, Enum.GetValues<WorkStatus>().Where(s => s != WorkStatus.None), "/WorkItems");
    }
}
