using EVVIVIO.Master.BusinessLogic.Abstractions.QuartzAbstractions;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using Master.Common;
using Microsoft.Extensions.Logging;
using Quartz;

namespace EVVIVIO.Master.BusinessLogic.QuartzJobs.BackgroundJobs;

/// <summary>
/// Gives memory back: a full garbage collection that also compacts the large object heap, where
/// project files and screenshots land.
/// </summary>
[DisallowConcurrentExecution]
public class CleanUpMemoryJob : MasterJob<CleanUpMemoryJob>
{
    public static readonly JobKey Key = new(nameof(CleanUpMemoryJob), Group);

    private readonly ISystemService _systemService;

    public CleanUpMemoryJob(ISystemService systemService, ILogger<CleanUpMemoryJob> logger, IDateTimeProvider dateTimeProvider)
        : base(Key, logger, dateTimeProvider)
    {
        _systemService = systemService;
    }

    public override async Task Execute(IJobExecutionContext context)
    {
        await base.Execute(context);
        _systemService.RequestGCCollect();
    }
}
