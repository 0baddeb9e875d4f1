/*
 * Periodic check that registers GetEmailConfirmationAnswersJob30 to run every minute when IMAP
 * settings exist for mail accounts. When none exist, this job schedules nothing.
 */
using Master.QuartzJobs.EmailJobs;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.BusinessLogic.Abstractions.QuartzAbstractions;
using EVVIVIO.Master.BusinessLogic.Services.QuartzJobs;
using Quartz;

namespace Master.QuartzJobs.SchedulerJobs;

[DisallowConcurrentExecution()]
public class CheckImapSettingsJob : MasterJob<CheckImapSettingsJob>
{
    private readonly IMailAccountsService _mailAccountsService;
    private readonly IQuartzService _quartzService;

    public static readonly JobKey Key = new(nameof(CheckImapSettingsJob), Group);

    public CheckImapSettingsJob(IMailAccountsService mailAccountsService,
        IQuartzService quartzService,
        Common.IDateTimeProvider dateTimeProvider,
        ILogger<CheckImapSettingsJob> logger)
        : base(Key, logger, dateTimeProvider)
    {
        _mailAccountsService = mailAccountsService;
        _quartzService = quartzService;
    }

    public override async Task Execute(IJobExecutionContext context)
    {
        await base.Execute(context);

        // Despite its name, the flag holds the result of the IMAP-settings check, not a lookup of
        // any Quartz job.
        var quartzJobExists = await _mailAccountsService.CheckImapSettingsExistsAsync();

        if (quartzJobExists)
        {
            // This call repeats on every run while settings exist, always with the same job key
            // and the same one-minute cron expression.
            await _quartzService.AddPeriodicShedulerByCronAsync<GetEmailConfirmationAnswersJob30>(
                GetEmailConfirmationAnswersJob30.Key,
                QuartzCronGenerator.CronExpression.EveryNMinutes(1)
            );
        }
    }
}
