/*
 * Finds open licence utilisations tied to a work definition whose licence the licence manager
 * finds neither valid nor about to expire, and reduces them to pairs of work definition id and
 * requester name. Every work item in deploy or in work whose work definition id and agent name
 * form one of those pairs gets a stop request sent to its agent's client. It also gets an audit
 * record under the licence manager user. The job itself writes no status change to the work items.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.QuartzAbstractions;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services.License;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.Services.Abstractions;
using EVVIVIO.Utilities.QLicenseCore;
using Master.Common;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Quartz;

namespace EVVIVIO.Master.BusinessLogic.QuartzJobs.BackgroundJobs;

/// <summary>
/// Stops on their agents the work items whose robot licence the licence library no longer finds
/// valid; the agent reports the robot stopped and the agent hub ends the work item.
/// </summary>
[DisallowConcurrentExecution]
public class StopWorkItemsWithInvalidLicensesJob : MasterJob<StopWorkItemsWithInvalidLicensesJob>
{
    public static readonly JobKey Key = new(nameof(StopWorkItemsWithInvalidLicensesJob), Group);

    private const string AuditUser = "LicenseManager";

    private readonly IMasterDatabaseFactory _database;
    private readonly ICompetitiveLicenseManager _licenseManager;
    private readonly IAgentHubService _agentHubService;
    private readonly IAuditService _auditService;

    public StopWorkItemsWithInvalidLicensesJob(IMasterDatabaseFactory database, ICompetitiveLicenseManager licenseManager,
        IAgentHubService agentHubService, IAuditService auditService,
        ILogger<StopWorkItemsWithInvalidLicensesJob> logger, IDateTimeProvider dateTimeProvider)
        : base(Key, logger, dateTimeProvider)
    {
        _database = database;
        _licenseManager = licenseManager;
        _agentHubService = agentHubService;
        _auditService = auditService;
    }

    public override async Task Execute(IJobExecutionContext context)
    {
        await base.Execute(context);
        var token = context.CancellationToken;

        var inUse = await _database.QueryAsync<LicenseUtilization>(q => q
            .Where(u => u.UtilizeEndTime == null && u.WorkDefinitionId != null)
            .Include(u => u.RobotLicense)
            .ToListAsync(token), cancellationToken: token);
        // Each open utilisation is validated once per run. The pair matches how the dispatcher
        // writes utilisations, with the agent name as requester: (5, A) matches an item of
        // definition 5 running on the agent named A.
        var invalid = inUse
            .Where(u => _licenseManager.ValidateRobotLicense(u.RobotLicense.License ?? string.Empty).Status
                is not (LicenseStatus.Valid or LicenseStatus.AboutToExpire))
            .Select(u => (u.WorkDefinitionId!.Value, u.LicenseRequester))
            .ToHashSet();
        // When no licence is invalid, the running items are not queried at all.
        if (invalid.Count == 0)
        {
            return;
        }

        var running = await _database.QueryAsync<WorkItem>(q => q
            .Where(i => (i.WorkStatus == WorkStatus.InDeploy || i.WorkStatus == WorkStatus.InWork) && i.Agent != null)
            .Include(i => i.Agent)
            .ToListAsync(token), cancellationToken: token);
        // The hash set keeps each lookup constant-time. Several items matching the same pair each
        // get their own stop request and audit record.
        foreach (var item in running.Where(i => invalid.Contains((i.WorkDefinitionId, i.Agent!.Name))))
        {
            await _agentHubService.StopRobotAsync(item.Agent!.ClientId);
            await _auditService.AddAuditRecord(AuditUser, LoggableAction.Stop, AuditUser, item.Id.ToString(),
                "Work item was stopped due to robot license expiration");
        }
    }
}
