using Master.Common;
using Microsoft.Extensions.Logging;
using Quartz;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.QuartzAbstractions;

/// <summary>
/// Base of a Quartz job of type <typeparamref name="TJob"/>; its Execute records the start of each run.
/// </summary>
public abstract class MasterJob<TJob> : MasterJob
{
    protected MasterJob(JobKey jobKey, ILogger logger, IDateTimeProvider dateTimeProvider)
        : base(jobKey, logger, dateTimeProvider)
    {
    }

    /// <summary>
    /// Logs the start of the run: the job, the key it runs under, and when it fired.
    /// </summary>
    public override Task Execute(IJobExecutionContext context)
    {
        _logger.LogDebug("{Job} ({JobKey}) started at {Now:O}, run {FireInstanceId} under {RunKey} fired at {FireTime:O}",
            typeof(TJob).Name, _jobKey, _dateTimeProvider.Now, context.FireInstanceId, context.JobDetail.Key, context.FireTimeUtc);

        return Task.CompletedTask;
    }
}
