/*
 * Quartz job that asks the lockout service to lock users whenever inactivity locking is enabled in
 * the security configuration. The base job step runs first, and any failure is logged and then
 * rethrown to the scheduler.
 */
using System;
using System.Threading.Tasks;
using Master.Common;
using Microsoft.Extensions.Logging;
using EVVIVIO.Master.BusinessLogic.Abstractions.QuartzAbstractions;
using EVVIVIO.Master.Common.Services.Abstractions;
using EVVIVIO.Master.Infrastructure.UserAuth;
using Quartz;

namespace Master.QuartzJobs.UserBlockJobs;

/// <summary>
/// Quartz will not start a second run of this job while one is still executing.
/// </summary>
[DisallowConcurrentExecution]
public class UserBlockJob : MasterJob<UserBlockJob>
{
    public static readonly JobKey Key = new ("UserBlockJob", "masterServices");

    private readonly IUserLockoutService _userLockoutService;
    private readonly SecurityConfiguration _securityConfiguration;

    public UserBlockJob(
        IDateTimeProvider dateTimeProvider,
        ILogger<UserBlockJob> logger,
        IUserLockoutService userLockoutService,
        SecurityConfiguration securityConfiguration) : base(Key, logger, dateTimeProvider)
    {
        _userLockoutService = userLockoutService;
        _securityConfiguration = securityConfiguration;
    }

    public override async Task Execute(IJobExecutionContext context)
    {
        await base.Execute(context);
        try
        {
            // An InactiveDays of zero turns the sweep off; any other value, even a negative one,
            // lets it run.
            if (_securityConfiguration.InactiveDays != 0)
            {
                await _userLockoutService.LockUsersAsync();
            }
        }
        catch (Exception e)
        {
            _logger.LogError(e, $"Error during {nameof(UserBlockJob)} execution.");
            throw;
        }
    }
}
