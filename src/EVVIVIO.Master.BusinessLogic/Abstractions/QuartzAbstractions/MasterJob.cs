using Master.Common;
using Microsoft.Extensions.Logging;
using Quartz;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.QuartzAbstractions;

/// <summary>
/// Base of the Master's Quartz jobs; a job overrides Execute and calls the base first.
/// </summary>
public abstract class MasterJob : IJob
{
    /// <summary>
    /// Group of the recurring service jobs.
    /// </summary>
    public const string Group = "masterServices";

    /// <summary>
    /// Group of the jobs that run once.
    /// </summary>
    public const string FireForgetGroup = "masterFireForget";

    protected readonly ILogger _logger;
    protected readonly IDateTimeProvider _dateTimeProvider;

    /// <summary>
    /// The key the job type is known by; a run may be scheduled under another key (a scheduler's own).
    /// </summary>
    protected readonly JobKey _jobKey;

    protected MasterJob(JobKey jobKey, ILogger logger, IDateTimeProvider dateTimeProvider)
    {
        _jobKey = jobKey;
        _logger = logger;
        _dateTimeProvider = dateTimeProvider;
    }

    /// <summary>
    /// The work of one run. Overrides call the base first; the run's cancellation token is
    /// <see cref="IJobExecutionContext.CancellationToken"/>.
    /// </summary>
    public abstract Task Execute(IJobExecutionContext context);
}
