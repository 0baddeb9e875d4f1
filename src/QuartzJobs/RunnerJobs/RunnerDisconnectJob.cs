using Master.Hubs;
using Master.Models.RunnerHubModels;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.CompetitiveLicenses;
using EVVIVIO.Master.BusinessLogic.Abstractions.QuartzAbstractions;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services.License;
using EVVIVIO.Master.BusinessLogic.Services.Extensions;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Models.Enums;
using Quartz;

namespace Master.QuartzJobs.RunnerJobs;

/// <summary>
/// Releases an agent's licences and audits the disconnect once the user has left the runner hub.
/// </summary>
public class RunnerDisconnectJob : MasterJob<RunnerDisconnectJob>
{
    private readonly IAuditService _auditService;
    private readonly ICompetitiveLicenseManager _licenseManager;

    public static readonly JobKey Key = new(nameof(RunnerDisconnectJob), FireForgetGroup);

    public RunnerDisconnectJob(
        Common.IDateTimeProvider dateTimeProvider,
        ICompetitiveLicenseManager licenseManager,
        IAuditService auditService,
        ILogger<RunnerDisconnectJob> logger) : base(Key, logger, dateTimeProvider)
    {
        _licenseManager = licenseManager;
        _auditService = auditService;
    }

    public override async Task Execute(IJobExecutionContext context)
    {
        await base.Execute(context);

        var model = context.GetModel<RunnerDisconnectJobModel>();

        // A cancelled job leaves the agent registered and its licences locked.
        if (context.CancellationToken.IsCancellationRequested)
            return;

        // Licences are released and the disconnect audited only by the call that removes the user,
        // so a duplicate job for the same name does nothing.
        if (RunnerHub.RunnerUsers.TryRemove(model.UserName, out var user))
        {
            await _licenseManager.UnlockAllLicensesAsync(new UnlockLicensesRequest(model.UserName));

            await _auditService.AddAuditRecord(model.UserName, LoggableAction.AgentDisconnected, Sections.Agents, null, null, null, user.UserIpAddress);
        }
    }
}
