/*
 * Periodic job that synchronizes Active Directory groups, but only while the UseAdGroups setting
 * is switched on.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.QuartzAbstractions;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.BusinessLogic.Services.QuartzJobs;
using EVVIVIO.Master.Common.Models.Enums;
using Quartz;

namespace Master.QuartzJobs.SchedulerJobs;

[DisallowConcurrentExecution()]
public class SynchronizeAdGroupsJob : MasterJob<SynchronizeAdGroupsJob>
{
    public static readonly JobKey Key = new(nameof(SynchronizeAdGroupsJob), Group);

    private readonly ISettingsService _settingsService;
    private readonly IActiveDirectoryGroupsSynchronizer _activeDirectoryGroupsSynchronizer;
    /// <summary>
    /// This is the same logger instance that is passed to the base constructor. Declaring it here
    /// hides any inherited _logger member inside this class.
    /// </summary>
    private readonly ILogger<SynchronizeAdGroupsJob> _logger;

    public SynchronizeAdGroupsJob(ISettingsService settingsService,
        IActiveDirectoryGroupsSynchronizer activeDirectoryGroupsSynchronizer,
        Common.IDateTimeProvider dateTimeProvider,
        ILogger<SynchronizeAdGroupsJob> logger)
        : base(Key, logger, dateTimeProvider)
    {
        _settingsService = settingsService;
        _activeDirectoryGroupsSynchronizer = activeDirectoryGroupsSynchronizer;
        _logger = logger;
    }

    public override async Task Execute(IJobExecutionContext context)
    {
        await base.Execute(context);

        var synchronizeAdGroups = await _settingsService.GetSettingsRecordAsync(SettingType.UseAdGroups);

        // The setting is stored as a string. Sync runs only when bool.TryParse reads it as true,
        // which is case-insensitive, so "True" and "true" both count. Null, empty, "false" and
        // text such as "1" all skip it.
        if (bool.TryParse(synchronizeAdGroups, out var result) && result)
        {
            await _activeDirectoryGroupsSynchronizer.SynchronizeGroupsAsync();
        }
    }
}
