/*
 * Ranks work definitions by how many of their visible work items started within a period, and
 * describes each one with outcome counts, average run time and a twelve-hour start histogram. One
 * query loads every run that started within the longer of the period and twelve hours. The ranking
 * and the counts use only the runs inside the period, while the histogram uses all loaded runs.
 * Results are ordered by starts, then by name, and cut to count.
 */
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models.BlazorModels;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.Services.Abstractions.BlazorWidgetServices;
using EVVIVIO.Master.Common.ViewModels.BlazorComponents;
using Microsoft.EntityFrameworkCore;

namespace EVVIVIO.Master.BusinessLogic.Services.BlazorMonitoringWidgetServices;

/// <summary>
/// The work definitions started most often in the period, with their outcomes, average run time
/// and starts in each of the last twelve hours.
/// </summary>
public class TopTasksWidgetService : ITopTasksWidgetService
{
    /// <summary>
    /// The number of hourly buckets in the histogram.
    /// </summary>
    private const int Hours = 12;

    private readonly IMasterDatabaseFactory _database;
    private readonly IMasterUser _user;

    public TopTasksWidgetService(IMasterDatabaseFactory database, IMasterUser user)
    {
        _database = database;
        _user = user;
    }

    /// <summary>
    /// Nothing until the page has chosen its period (its first render passes none).
    /// </summary>
    public async Task<IEnumerable<TopTasksWidgetModel>> GetTopTasksDataAsync(DatePeriod period, int count, CancellationToken cancellationToken)
    {
        if (period is null)
        {
            return [];
        }

        var now = DateTime.UtcNow;
        // Loads enough history for both uses: a 1-hour period reads twelve hours, and a 24-hour
        // period reads twenty-four.
        var since = now.AddHours(-Math.Max(period.Hours, Hours));
        var groups = await _user.GroupsAsync();
        var runs = await _database.QueryAsync<WorkItem, List<Run>>(q => q.Visible(groups)
            .Where(w => w.ExecutionStartTime != null && w.ExecutionStartTime >= since)
            .Select(w => new Run(w.WorkDefinitionId, w.WorkDefinition.Name, w.WorkStatus, w.ExecutionStartTime!.Value, w.ExecutionEndTime))
            .ToListAsync(cancellationToken), cancellationToken: cancellationToken);
        var periodStart = period.Since();
        return runs.Where(r => r.Start >= periodStart).GroupBy(r => r.WorkDefinitionId)
            .Select(g =>
            {
                // Only runs with an end time enter the average, which is cut to whole seconds:
                // runs of 30 and 45 seconds give 37.
                var finished = g.Where(r => r.End.HasValue).ToList();
                // Histogram bucket h covers the hours from now - 12 + h up to now - 11 + h, so
                // bucket 0 is the oldest hour and bucket 11 the latest. The buckets count the
                // starts of all loaded runs of the definition, including runs before the period.
                return new TopTasksWidgetModel
                {
                    Name = g.First().Name,
                    StartsCount = g.Count(),
                    RunningCount = g.Count(r => r.Status is WorkStatus.InDeploy or WorkStatus.InWork),
                    SuccessCount = g.Count(r => r.Status == WorkStatus.Ok),
                    FailedCount = g.Count(r => r.Status is WorkStatus.Failed or WorkStatus.ScriptError or WorkStatus.ExecutionTimeout or WorkStatus.ErrorLicenseNotVacant),
                    OtherStatusCount = g.Count(r => r.Status is WorkStatus.None or WorkStatus.New or WorkStatus.Aborted),
                    AvgTimeSec = finished.Count == 0 ? 0 : (int)finished.Average(r => (r.End!.Value - r.Start).TotalSeconds),
                    HourlyStartsCount = Enumerable.Range(0, Hours)
                        .Select(h => runs.Count(r => r.WorkDefinitionId == g.Key
                                                     && r.Start >= now.AddHours(h - Hours) && r.Start < now.AddHours(h - Hours + 1)))
                        .ToList(),
                };
            })
            .OrderByDescending(m => m.StartsCount).ThenBy(m => m.Name).Take(count).ToList();
    }

    /// <summary>
    /// One loaded work item, keyed by its work definition.
    /// </summary>
    private sealed record Run(long WorkDefinitionId, string Name, WorkStatus Status, DateTime Start, DateTime? End);
}
