/*
 * Dispatches queued work items in order of creation time, then id. One query loads the items with
 * their definition, project version, parameters and queue licences, and another loads the free
 * connected agents. Each item then needs a valid, unused licence of its queue, an active project
 * version, and a free agent in one of its definition's agent groups that the locker lets it lock.
 * ReserveAsync binds item, agent and licence in a transaction. Only after that succeeds are the
 * status event sent and the robot started, and the lock is released in every case.
 */
using System.Security.Cryptography;
using System.Text.Json;
using EVVIVIO.Master.BusinessLogic.Abstractions.QuartzAbstractions;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services.License;
using EVVIVIO.Master.BusinessLogic.Services;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.SerializationTypes;
using EVVIVIO.Master.Common.Services.Abstractions;
using EVVIVIO.Utilities.QLicenseCore;
using Master.Common;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Quartz;

namespace EVVIVIO.Master.BusinessLogic.QuartzJobs.BackgroundJobs;

/// <summary>
/// Dispatches queued work items, oldest first: each goes to a free, connected agent of one of its
/// work definition's agent groups, with a free licence of its work queue that the licence library
/// finds valid. An item with no such agent or licence stays queued for the next run.
/// </summary>
[DisallowConcurrentExecution]
public class RunWorkItemsFromQueuesJob : MasterJob<RunWorkItemsFromQueuesJob>
{
    public static readonly JobKey Key = new(nameof(RunWorkItemsFromQueuesJob), Group);

    private readonly IMasterDatabaseFactory _database;
    private readonly ICompetitiveLicenseManager _licenseManager;
    private readonly IAgentHubService _agentHubService;
    private readonly IAgentLocker _agentLocker;
    private readonly IProjectService _projectService;
    private readonly IDataEventHubService _dataEventHubService;

    public RunWorkItemsFromQueuesJob(IMasterDatabaseFactory database, ICompetitiveLicenseManager licenseManager,
        IAgentHubService agentHubService, IAgentLocker agentLocker, IProjectService projectService,
        IDataEventHubService dataEventHubService, ILogger<RunWorkItemsFromQueuesJob> logger, IDateTimeProvider dateTimeProvider)
        : base(Key, logger, dateTimeProvider)
    {
        _database = database;
        _licenseManager = licenseManager;
        _agentHubService = agentHubService;
        _agentLocker = agentLocker;
        _projectService = projectService;
        _dataEventHubService = dataEventHubService;
    }

    public override async Task Execute(IJobExecutionContext context)
    {
        await base.Execute(context);
        var token = context.CancellationToken;

        // A split query keeps the several collection includes from multiplying rows in one join.
        // Ordering by id after creation time gives a stable first-come order when creation times
        // are equal.
        var queued = await _database.QueryAsync<WorkItem>(q => q
            .Where(i => i.WorkStatus == WorkStatus.New && !i.WorkDefinition.IsDeleted)
            .Include(i => i.WorkDefinition).ThenInclude(d => d.Project).ThenInclude(p => p.ActiveVersion)
            .Include(i => i.WorkDefinition).ThenInclude(d => d.WorkDefinitionParams).ThenInclude(p => p.RpaParameter)
            .Include(i => i.WorkQueue).ThenInclude(w => w.WorkQueueRobotLicenses).ThenInclude(l => l.RobotLicense).ThenInclude(l => l.Utilizations)
            .OrderBy(i => i.CreationTime).ThenBy(i => i.Id)
            .AsSplitQuery()
            .ToListAsync(token), cancellationToken: token);
        if (queued.Count == 0)
        {
            return;
        }

        var freeAgents = await _database.QueryAsync<Agent>(q => q
            .Where(a => !a.IsDeleted && a.State == AgentState.Connected && a.Action == null && a.CurrentWorkItemId == null)
            .Include(a => a.AgentGroups)
            .OrderBy(a => a.Id)
            .ToListAsync(token), cancellationToken: token);
        // Licences given out in this run. The utilisations loaded above do not show them, because
        // the new utilisation rows are written in separate transactions, so without this set two
        // items could pick the same licence.
        var takenLicenseIds = new HashSet<long>();

        foreach (var item in queued)
        {
            // A licence qualifies only when every one of its utilisations has an end time and it
            // was not taken in this run. FirstOrDefault calls IsValid lazily, so the licence
            // manager is asked only until the first valid candidate.
            var license = item.WorkQueue.WorkQueueRobotLicenses
                .Select(l => l.RobotLicense)
                .Where(l => !takenLicenseIds.Contains(l.Id) && l.Utilizations.All(u => u.UtilizeEndTime != null))
                .FirstOrDefault(IsValid);
            if (license == null)
            {
                _logger.LogDebug("Work item {WorkItemId} waits: no free valid licence of work queue {WorkQueueId}", item.Id, item.WorkQueueId);
                continue;
            }

            var version = item.WorkDefinition.Project.ActiveVersion;
            if (version == null)
            {
                _logger.LogWarning("Work item {WorkItemId} waits: project {ProjectId} has no active version", item.Id, item.WorkDefinition.ProjectId);
                continue;
            }

            // TryLock is tried only on agents in a matching group, and the first agent it succeeds
            // on is taken. An item with no lockable agent waits for the next run.
            var agent = freeAgents.FirstOrDefault(a => a.AgentGroups.Any(g => item.WorkDefinition.AgentGroupIds.Contains(g.Id)) && _agentLocker.TryLock(a));
            if (agent == null)
            {
                continue;
            }

            try
            {
                // If the database no longer shows the item as new or the agent as free, nothing is
                // reserved. The agent then stays in freeAgents and may be tried for later items.
                if (!await ReserveAsync(item.Id, agent.Id, license.Id, token))
                {
                    continue;
                }

                // Removing the agent and recording the licence keep later items in this run from
                // choosing them again.
                freeAgents.Remove(agent);
                takenLicenseIds.Add(license.Id);
                await WorkStatusEvents.SendAsync(_dataEventHubService, _database, item.Id, item.WorkDefinitionId, WorkStatus.InDeploy, _dateTimeProvider.Now);
                await SendAsync(item, agent, version, token);
            }
            finally
            {
                // The release comes after sending, so the lock covers the whole dispatch of this
                // item; the continue inside the try also passes through here.
                _agentLocker.ManualRelease(agent);
            }
        }
    }

    /// <summary>
    /// About-to-expire counts as valid, so such licences are still handed out.
    /// </summary>
    private bool IsValid(RobotLicense license) =>
        _licenseManager.ValidateRobotLicense(license.License ?? string.Empty).Status is LicenseStatus.Valid or LicenseStatus.AboutToExpire;

    /// <summary>
    /// Gives the work item the agent and the licence, if the item is still queued and the agent
    /// still free, in one transaction.
    /// </summary>
    private async Task<bool> ReserveAsync(long workItemId, long agentId, long licenseId, CancellationToken token)
    {
        var reserved = false;
        // Both rows are read with their conditions inside the transaction, so the reservation
        // returns false instead of overwriting when another change got there first.
        await _database.RunInTransactionAsync(async db =>
        {
            var item = await db.FindAsync<WorkItem>(i => i.Id == workItemId && i.WorkStatus == WorkStatus.New, cancellationToken: token);
            var agent = await db.FindAsync<Agent>(a => a.Id == agentId && a.CurrentWorkItemId == null && a.State == AgentState.Connected, cancellationToken: token);
            if (item == null || agent == null)
            {
                return;
            }

            var now = _dateTimeProvider.Now;
            item.WorkStatus = WorkStatus.InDeploy;
            item.AgentId = agent.Id;
            item.ExecutionStartTime = now;
            agent.CurrentWorkItemId = item.Id;
            // This open utilisation, with no end time, marks the licence as in use. It is keyed by
            // agent name and work definition, and the validity job closes it by that same pair
            // when the item fails.
            db.Insert(new LicenseUtilization
            {
                RobotLicenseId = licenseId,
                WorkDefinitionId = item.WorkDefinitionId,
                LicenseRequester = agent.Name,
                UtilizeStartTime = now,
            });
            await db.CommitAsync(token);
            reserved = true;
        }, token);
        return reserved;
    }

    private async Task SendAsync(WorkItem item, Agent agent, RpaProjectVersion version, CancellationToken token)
    {
        string fileHash;
        // The project file is hashed with SHA-256 and sent as uppercase hex, which is 64
        // characters for the 32-byte digest, alongside the file id.
        await using (var file = await _projectService.GetFileAsync(version))
        {
            fileHash = Convert.ToHexString(await SHA256.HashDataAsync(file, token));
        }

        // Secret parameters are not sent: the robot reads them through the agent hub.
        var parameters = new ParamsForSend
        {
            TaskParameters = item.WorkDefinition.WorkDefinitionParams
                .Where(p => p.RpaParameter == null || p.RpaParameter.Type is not (DataType.Password or DataType.Credential))
                .Select(p => new ComplexTaskParameters
                {
                    Name = p.Name,
                    Value = p.RpaParameter?.Value ?? p.ParameterValue,
                    DataType = p.RpaParameter?.Type.ToString() ?? nameof(DataType.String),
                })
                .ToList()
        };

        await _agentHubService.RunRobotWithoutProjectBinaryAsync(agent.ClientId, version.FileId.ToString(), fileHash,
            version.EntryPoint ?? string.Empty, JsonSerializer.Serialize(parameters));
        _logger.LogInformation("Work item {WorkItemId} sent to agent {AgentName}", item.Id, agent.Name);
    }
}
