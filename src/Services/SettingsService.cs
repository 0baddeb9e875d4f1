/*
 * Stores and reads key–value settings rows keyed by SettingType, and drives the maintenance,
 * emergency and normal operating modes on top of them. The current mode lives in the Maintenance
 * settings row; a missing row means Normal. Starting maintenance or emergency first writes a
 * hard-stop mode and then queues a Quartz job that carries the mode it replaced. Starting normal
 * mode resets the row and interrupts any of the three mode jobs that are still scheduled.
 * GetMaintenanceStatusAsync combines the stored mode, entity counts, connected agents and the
 * saved maintenance options into one snapshot.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Settings;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Constants;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using Microsoft.EntityFrameworkCore;
using EVVIVIO.Master.Common.Identity;
using Master.QuartzJobs.MaintenanceModeJobs;
using Quartz;

namespace Master.Services;

public class SettingsService(
    IMasterDatabaseFactory databaseFactory,
    IAgentConnectionsService agentConnectionsService,
    IQuartzService quartzService) : ISettingsService
{
    private readonly IMasterDatabaseFactory _databaseFactory = databaseFactory;
    private readonly IAgentConnectionsService _agentConnectionsService = agentConnectionsService;
    private readonly IQuartzService _quartzService = quartzService;

    public async Task<MaintenanceMode> GetMaintenanceModeAsync()
    {
        var setting = await GetSettingAsync(SettingType.Maintenance);
        if (setting is null) return MaintenanceMode.Normal;

        // Enum.Parse accepts both a member name and its numeric text, so the row parses whichever
        // form SetMaintenanceModeAsync wrote.
        return (MaintenanceMode)Enum.Parse(typeof(MaintenanceMode), setting.Value);
    }

    public async Task MaintenanceModeProcessStartAsync(MaintenanceModeParams maintenanceModeParams)
    {
        MaintenanceMode currentMode = await GetMaintenanceModeAsync();

        // When the system is already HardStopped, only the force variant is recorded and no job is
        // queued or options saved.
        if (currentMode == MaintenanceMode.HardStopped)
        {
            await SetMaintenanceModeAsync(MaintenanceMode.MaintenanceHardStopForce);

            return;
        }

        await SetMaintenanceModeAsync(MaintenanceMode.MaintenanceHardStop);

        // Mode carries the mode in effect before MaintenanceHardStop was written, not the new one.
        var model = new MaintenanceModeJobModel()
        {
            MaintenanceModeParams = maintenanceModeParams,
            Mode = currentMode
        };

        // These two values are what GetMaintenanceStatusAsync reads back as StopSoftTask and
        // EmergencyStopDelay.
        await UpdateSettingsRecord(SettingType.MaintenanceSoftStop, maintenanceModeParams.SoftStop.ToString());
        await UpdateSettingsRecord(SettingType.MaintenanceStopDelay, maintenanceModeParams.Delay.ToString());
        await _quartzService.FireAndForgetAsync<MaintenanceModeJob>(MaintenanceModeJob.Key, model, EVVIVIO.Master.Common.Constants.QuartzJobPriority.High);
    }

    public async Task EmergencyModeProcessStartAsync()
    {
        MaintenanceMode currentMode = await GetMaintenanceModeAsync();

        // Mirrors the maintenance path: HardStopped only records the force variant and returns.
        if (currentMode == MaintenanceMode.HardStopped)
        {
            await SetMaintenanceModeAsync(MaintenanceMode.EmergencyHardStopForce);

            return;
        }

        await SetMaintenanceModeAsync(MaintenanceMode.EmergencyHardStop);
        // No parameters are sent; the emergency job gets only the previous mode and runs at Top
        // priority, above the maintenance job's High.
        var model = new MaintenanceModeJobModel()
        {
            MaintenanceModeParams = null,
            Mode = currentMode
        };

        await _quartzService.FireAndForgetAsync<EmergencyModeJob>(EmergencyModeJob.Key, model, EVVIVIO.Master.Common.Constants.QuartzJobPriority.Top);
    }

    public async Task NormalModeProcessStartAsync()
    {
        // The mode row is reset before the jobs are removed.
        await SetMaintenanceModeAsync(MaintenanceMode.Normal);

        foreach (var key in new List<JobKey>
        {
            EmergencyModeJob.Key,
            MaintenanceModeJob.Key,
            MaintenanceHardStopJob.Key
        })

        {
            // A non-null start time is taken to mean the job is still scheduled, so only those
            // keys are interrupted and deleted.
            if (await _quartzService.GetStartTimeByJobKeyAsync(key) is not null)
            {
                await _quartzService.InterruptAndDeleteJobByJobKeyAsync(key);
            }
        }
    }

    public async Task<MaintenanceStatus> GetMaintenanceStatusAsync()
    {
        var mode = await GetMaintenanceModeAsync();

        MaintenanceStatus maintenanceStatus = new()
        {
            Mode = mode,
            TaskCount = await _databaseFactory.CountAsync<EVVIVIO.Master.Common.Models.Entities.WorkDefinition>(t => !t.IsDeleted),
            TaskInWorkCount = await _databaseFactory.CountAsync<EVVIVIO.Master.Common.Models.Entities.WorkItem>(w => w.WorkStatus == EVVIVIO.Master.Common.Models.Enums.WorkStatus.InWork),
            AgentsCount = await _databaseFactory.CountAsync<EVVIVIO.Master.Common.Models.Entities.Agent>(c => true),
            ConnectedAgentsCount = (await _agentConnectionsService.GetConnectedAgentsAsync()).Count,
            ProcessesCount = await _databaseFactory.CountAsync<EVVIVIO.Master.Workflows.Core.Data.Models.WorkflowSchema>(p => !p.IsDeleted),
            ProcessesInWorkCount = await _databaseFactory.CountAsync<EVVIVIO.Master.Workflows.Core.Data.Models.WorkflowSchema>(ph => ph.LastStatus == EVVIVIO.Master.Workflows.Contracts.Models.WorkflowStatuses.Executing),
            MaintenanceModeHardStopTime = mode == MaintenanceMode.MaintenanceHardStop
                ? GetMaintenanceModeHartStopTime()
                : null,
            StopSoftTask = bool.TryParse(await GetSettingsRecordAsync(SettingType.MaintenanceSoftStop), out var value) && value,
            EmergencyStopDelay =  int.TryParse(await GetSettingsRecordAsync(SettingType.MaintenanceStopDelay), out int result)
                ? result
                : 10,
        };

        return maintenanceStatus;
    }

    /// <summary>
    /// Inserts or updates one settings row in a transaction and returns an audit text, which stays
    /// empty when the stored value already equals the new one.
    /// </summary>
    public async Task<string> UpdateSettingsRecord(SettingType settingType, string value)
    {
        var auditMessage = string.Empty;

        await _databaseFactory.RunInTransactionAsync(
            async db =>
            {
                var setting = await db.FindAsync<Setting>(setting => setting.SettingType == settingType, null);
                // A missing row counts as a change, so the first write of any value always
                // produces an audit text.
                var isChanged = setting is null || setting.Value != value;

                if (setting != null)
                {
                    setting.Value = value;

                    db.Update(setting);
                }
                else
                {
                    db.Insert(new Setting()
                    {
                        SettingType = settingType,
                        Value = value,
                    });
                }

                if (isChanged)
                {
                    var resultValue = value;

                    // Boolean text is shown as Enabled or Disabled in the audit, e.g. "True"
                    // becomes Enabled; other values appear unchanged.
                    if (bool.TryParse(value, out bool parsedResult))
                    {
                        resultValue = parsedResult ? "Enabled" : "Disabled";
                    }

                    // The display name is looked up by the enum member's name in
                    // Settings.SettingsNames.
                    auditMessage = $"\"{Settings.SettingsNames[settingType.ToString()]}\" changed to {resultValue}";
                }

                await db.CommitAsync();
            });

        return auditMessage;
    }

    public async Task<string> GetSettingsRecordAsync(SettingType settingType)
    {
        var result = await _databaseFactory.QuerySingleAsync<Setting>(
            async settings => await settings.FirstOrDefaultAsync(p => p.SettingType == settingType), null);

        // Callers get an empty string rather than null when no row exists.
        return result is not null ? result.Value : string.Empty;
    }

    public async Task<Setting?> GetSettingAsync(SettingType settingType) =>
        await _databaseFactory.QuerySingleAsync<Setting>(
            async settings => await settings.FirstOrDefaultAsync(p => p.SettingType == settingType), null);

    /// <summary>
    /// Blocks on the asynchronous Quartz lookup and converts its offset to UTC; null when no
    /// hard-stop job is scheduled.
    /// </summary>
    private DateTime? GetMaintenanceModeHartStopTime()
    {
        var hardStopTime = _quartzService.GetStartTimeByJobKeyAsync(MaintenanceHardStopJob.Key)
            .ConfigureAwait(false)
            .GetAwaiter()
            .GetResult();

        return hardStopTime != null ? hardStopTime.Value.UtcDateTime : null;
    }

    public async Task SetMaintenanceModeAsync(MaintenanceMode mode)
    {
        await _databaseFactory.RunInTransactionAsync(
            async db =>
            {
                var setting = await db.FindAsync<Setting>(setting => setting.SettingType == SettingType.Maintenance, null);

                if (setting is null)
                {
                    // A new row stores the mode's name, while an existing row gets its numeric
                    // value.
                    db.Insert(new Setting()
                    {
                        SettingType = SettingType.Maintenance,
                        Value = mode.ToString(),
                    });
                }
                else
                {
                    setting.Value = ((int)mode).ToString();

                    db.Update(setting);
                }

                await db.CommitAsync();
            });
    }

    /// <summary>
    /// Returns the ExportLimit setting, or 10000 when the row is missing or not an integer, e.g.
    /// "500" gives 500.
    /// </summary>
    public async Task<int> GetCsvExportLimitAsync()
    {
        var setting = await _databaseFactory.QuerySingleAsync<Setting>(
            async settings => await settings.FirstOrDefaultAsync(s => s.SettingType == SettingType.ExportLimit), null);

        int limit = 10000;
        if (setting is not null && int.TryParse(setting.Value, out int parsedLimit))
        {
            limit = parsedLimit;
        }

        return limit;
    }

    /// <summary>
    /// ToDictionaryAsync throws if two rows share a SettingType, since each key may appear once.
    /// </summary>
    public async Task<Dictionary<SettingType, string>> GetAllSettingsAsync()
    {
        return await _databaseFactory.QueryAsync<Setting, Dictionary<SettingType, string>>(
            settings => settings.ToDictionaryAsync(p => p.SettingType, p => p.Value),
            null);
    }
}
