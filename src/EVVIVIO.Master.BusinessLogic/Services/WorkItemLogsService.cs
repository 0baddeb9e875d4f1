/*
 * Stores agent log lines under the work item that agent is running. Both entry points turn their
 * input into WorkItemLog rows with a UTC time and a parsed level. WriteAsync then finds the
 * agent's newest work item in deploy or in work, stamps its id on every row, and inserts them all
 * in one transaction.
 */
using System.Globalization;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Logs;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Infrastructure.Exceptions;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using Microsoft.EntityFrameworkCore;
using LogLevel = EVVIVIO.Master.Common.Models.LogLevel;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// Stores the log lines an agent sends as logs of the work item it is running.
/// </summary>
public class WorkItemLogsService : IWorkItemLogsService
{
    private readonly IMasterDatabaseFactory _factory;

    public WorkItemLogsService(IMasterDatabaseFactory factory)
    {
        _factory = factory;
    }

    /// <exception cref="ItemNotFoundException">the agent runs no work item</exception>
    public Task WriteLog(long agentId, string logDate, string logLevel, string logMessage) =>
        WriteAsync(agentId, [new WorkItemLog
        {
            // Invariant-culture parse. A time without an offset is taken as UTC, and one with an
            // offset is shifted to UTC, e.g. 12:00+02:00 is stored as 10:00. An unparseable string
            // gives the current time.
            Time = DateTime.TryParse(logDate, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var time)
                ? DateTime.SpecifyKind(time, DateTimeKind.Utc)
                : DateTime.UtcNow,
            Level = ParseLevel(logLevel),
            Message = logMessage,
        }]);

    public Task WriteLogsAsync(LogsBatchModel logsBatch) =>
        WriteAsync(logsBatch.AgentId, logsBatch.LogMessages.Select(m => new WorkItemLog
        {
            Time = m.Date == default ? DateTime.UtcNow : DateTime.SpecifyKind(m.Date.ToUniversalTime(), DateTimeKind.Utc),
            Level = ParseLevel(m.Level.ToString()),
            Message = m.Message,
        }).ToList());

    private async Task WriteAsync(long agentId, List<WorkItemLog> logs)
    {
        // Throws before any row is inserted when the agent runs nothing, so no log is stored
        // without a work item.
        var workItemId = await _factory.QueryAsync<WorkItem, long?>(q => q
                             .Where(w => w.AgentId == agentId && (w.WorkStatus == WorkStatus.InDeploy || w.WorkStatus == WorkStatus.InWork))
                             .OrderByDescending(w => w.ExecutionStartTime)
                             .Select(w => (long?)w.Id)
                             .FirstOrDefaultAsync())
                         ?? throw new ItemNotFoundException($"Agent {agentId} runs no work item");
        await _factory.RunInTransactionAsync(async db =>
        {
            foreach (var log in logs)
            {
                log.WorkItemId = workItemId;
                db.Insert(log);
            }

            await db.CommitAsync();
        });
    }

    /// <summary>
    /// A level by its name, also in the short forms robots write (Info, Warn, Fatal); Information
    /// when unknown.
    /// </summary>
    private static LogLevel ParseLevel(string? level) => level?.Trim().ToLowerInvariant() switch
    {
        "info" => LogLevel.Information,
        "warn" => LogLevel.Warning,
        "fatal" => LogLevel.Critical,
        _ => Enum.TryParse<LogLevel>(level, true, out var parsed) && Enum.IsDefined(parsed) ? parsed : LogLevel.Information,
    };
}
