/*
 * Periodic sweep that logs out signed-in users whose inactivity has passed the configured session
 * timeout and audits each forced logout. For each signed-in user id it subtracts the last recorded
 * activity from the provider's current time and compares the result with ExpirationTimeMinutes.
 * Users past the limit are logged out, and a DisableUser record is written under Settings with the
 * user's name when one is found.
 */
using Master.QuartzJobs.SchedulerJobs;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.BusinessLogic.Abstractions.QuartzAbstractions;
using EVVIVIO.Master.BusinessLogic.Services.QuartzJobs;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.Services.Abstractions;
using EVVIVIO.Master.Infrastructure.UserAuth;
using Quartz;

namespace Master.QuartzJobs.SchedulerJobs;

public class AuditAfterUserSessionTimeOutJob : MasterJob<AuditAfterUserSessionTimeOutJob>
{
    /// <summary>
    /// The key name is a literal string equal to the class name, and the job sits in the periodic
    /// Group.
    /// </summary>
    public static readonly JobKey Key = new("AuditAfterUserSessionTimeOutJob", Group);

    private readonly ISignInStateService _signInStateService;
    private readonly SecurityConfiguration _securityConfiguration;
    private readonly IUserActivityService _userActivityService;
    private readonly IAuditService  _auditService;
    private readonly IUserReadService _userReadService;

    public AuditAfterUserSessionTimeOutJob(
        ILogger<MasterJob<AuditAfterUserSessionTimeOutJob>> logger,
        Common.IDateTimeProvider dateTimeProvider,
        SecurityConfiguration securityConfiguration,
        ISignInStateService signInStateService,
        IUserActivityService userActivityService,
        IAuditService auditService,
        IUserReadService userReadService)
        : base(Key, logger, dateTimeProvider)
    {
        _securityConfiguration = securityConfiguration;
        _signInStateService = signInStateService;
        _userActivityService = userActivityService;
        _auditService = auditService;
        _userReadService = userReadService;
    }

    public override async Task Execute(IJobExecutionContext context)
    {
        await base.Execute(context);

        var loggedUsers = await _signInStateService.GetAllLoginUsers();

        foreach (var userId in loggedUsers)
        {
            var lastActivity = await _userActivityService.GetLastActivityAsync(userId);

            // Example: with ExpirationTimeMinutes set to 30, a user idle for 31 minutes is logged
            // out. One idle for exactly 30 minutes is kept, because the test is strictly greater
            // than.
            var timeSinceLastActivity = _dateTimeProvider.Now - lastActivity;
            var sessionTimeout = TimeSpan.FromMinutes(_securityConfiguration.ExpirationTimeMinutes);

            if (timeSinceLastActivity > sessionTimeout)
            {
                await _signInStateService.RegisterLogout(userId);
                // The user is looked up after logout only to name them in the audit. A null result
                // still writes the record, with a null user name.
                var userModel = await _userReadService.FindByIdAsync(userId);
                await _auditService.AddAuditRecord(string.Empty, LoggableAction.DisableUser, Sections.Settings, userId, "The user was disabled because the inactivity timeout expired.", userModel?.UserName);
            }
        }
    }
}
