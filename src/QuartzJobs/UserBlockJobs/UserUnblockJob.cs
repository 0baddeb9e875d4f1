/*
 * Quartz job that unblocks one user, whose e-mail arrives in the job data under the key "model".
 * The base job step runs first, then the unblock service is called.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using EVVIVIO.Master.BusinessLogic.Abstractions.QuartzAbstractions;
using EVVIVIO.Master.Common.Services.Abstractions;
using Quartz;
using Master.Common;

namespace Master.QuartzJobs.UserBlockJobs;

[DisallowConcurrentExecution]
public class UserUnblockJob : MasterJob<UserUnblockJob>
{
    public static readonly JobKey Key = new ("UserUnblockJob", "masterServices");
    private readonly IUserUnblockService _userUnlockoutService;

    public UserUnblockJob(IDateTimeProvider dateTimeProvider, 
        ILogger<UserUnblockJob> logger, 
        IUserUnblockService userUnlockoutService) : base(Key, logger, dateTimeProvider)
    {
        _userUnlockoutService = userUnlockoutService;
    }

    public override async Task Execute(IJobExecutionContext context)
    {
        await base.Execute(context);
        try
        {
            // MergedJobDataMap combines job and trigger data, with trigger values winning, so
            // whoever schedules this job must supply the address under "model".
            string email = context.MergedJobDataMap.GetString("model"); 
            await _userUnlockoutService.UnlockUser(email);
        }
        catch(Exception ex)
        {
            // Failures are logged but not rethrown, so Quartz sees the run as completed.
            _logger.LogError(ex, "The user could not be unblocked");
        }
    }
}
