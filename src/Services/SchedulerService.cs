/*
 * Turns stored scheduler records into Quartz jobs through IQuartzService, each under key
 * "scheduler_{id}" in group "masterScheduler". Calendar-mode schedulers get a single one-shot
 * trigger at the next listed date and start time, shifted from the author's UTC offset to
 * server-local time. Other modes become recurring cron triggers. Because QuartzService replaces
 * any job with the same key, AddOrUpdateJobAsync serves for both create and update, and
 * CheckScheduleAsync rebuilds the whole group from active database records. A scheduler with
 * neither a work definition nor a workflow schema id gets no job.
 */
using AutoMapper;

using Master.Common;

using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Schedulers;
using EVVIVIO.Master.BusinessLogic.Abstractions.QuartzAbstractions;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.BusinessLogic.Extensions;
using EVVIVIO.Master.Common.Common;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.Models.ProcessServiceModels;
using EVVIVIO.Master.Common.Models.ShedulerServiceModels;
using EVVIVIO.Master.Common.Models.WorkItemsServiceModels;
using EVVIVIO.Master.Common.SerializationTypes;
using EVVIVIO.Master.Workflows.Contracts.Models;

using Quartz;

using Cron2QuartzNet = Cron2Quartz.Net;

namespace Master.Services
{
    public class SchedulerService : ISchedulerService
    {
        private readonly IMasterDatabaseFactory _databaseFactory;
        private readonly ILogger<SchedulerService> _logger;
        private readonly IQuartzService _quartzService;
        private readonly IDateTimeProvider _dateTimeProvider;
        private readonly IMapper _mapper;

        public SchedulerService(IMasterDatabaseFactory databaseFactory, ILogger<SchedulerService> logger,
            IQuartzService quartzService, IDateTimeProvider dateTimeProvider, IMapper mapper)
        {
            _databaseFactory = databaseFactory;
            _logger = logger;
            _quartzService = quartzService;
            _dateTimeProvider = dateTimeProvider;
            _mapper = mapper;
        }

        public async Task CheckScheduleAsync()
        {
            // The group is emptied first so that schedulers no longer active in the database lose
            // their jobs; only active ones are added back below.
            await _quartzService.ClearAllJobsByGroupAsync("masterScheduler");

            // The query runs as the system user and loads ScheduleDefinition, which both the
            // mapping and the log message read.
            var schedulers = await _databaseFactory.QueryAsync<Scheduler, List<Scheduler>>(x => x.Where(x => x.IsActive).Include(x => x.ScheduleDefinition).ToListAsync(),
                null, SystemMasterUser.Create());

            foreach (var scheduler in schedulers.ToList())
            {
                var mapped = _mapper.Map<SchedulerModelEdit>(scheduler);

                await AddOrUpdateJobAsync(mapped);

                _logger.LogInformation("Scheduler was added > Id: {0}, Schedule mode: {1}, Job Id: {2}",
                    scheduler.Id, scheduler.ScheduleDefinition.ScheduleMode, scheduler.JobId);
            }
        }

        public async Task AddOrUpdateJobAsync(SchedulerModel scheduler)
        {
            var scheduleMode = scheduler.ScheduleType.ScheduleMode;
            // This model is carried inside the job contract, so the job receives the full schedule
            // data it was created from.
            var serviceModel = new ScheduleServiceModel(scheduler.Id, scheduler.ScheduleType.CalendarData, scheduler.AuthorTimeZoneOffset,
                scheduler.ScheduleType.CalendarStartTimes, scheduler.WorkDefinitionId, scheduler.WorkflowSchemaId, scheduler.ScheduleType.ScheduleMode);

            switch (scheduleMode)
            {
                case ScheduleMode.Calendar:
                    await ScheduleCalendarJobAsync(serviceModel);
                    break;
                default:
                    // Picks the first system zone whose base offset equals the author's whole-hour
                    // offset, e.g. 3 matches a zone at +03:00. Base offset ignores daylight
                    // saving, and with no match the value is null, so no zone is set on the cron
                    // trigger.
                    var timeZone = TimeZoneInfo.GetSystemTimeZones()
                        .FirstOrDefault(x => x.BaseUtcOffset == new TimeSpan(scheduler.AuthorTimeZoneOffset, 0, 0));
                    var jobKey = CreateShedulerJobKey(scheduler.Id);

                    // A work definition wins over a workflow schema when both are set.
                    if (scheduler.WorkDefinitionId is not null)
                    {
                        var contract = new WorkItemStartJobModel
                        {
                            BlockId = null,
                            ParamsForSend = null,
                            ProcessId = null,
                            StartType = StartType.Calendar,
                            WorkDefinitionId = scheduler.WorkDefinitionId.Value,
                            Schedule = serviceModel
                        };
                        // The stored cron text is first normalized by the extension, then
                        // converted to Quartz's cron format.
                        var cronExpression = Cron2QuartzNet.CronConverter.ToQuartz(scheduler.ScheduleType.CronExpression.NormalizeCronExpression());
                        await _quartzService.AddPeriodicShedulerByCronAsync<Master.QuartzJobs.SchedulerJobs.WorkItemStartJob>(jobKey, cronExpression, timeZone, contract, false);
                    }
                    else if (scheduler.WorkflowSchemaId is not null)
                    {
                        var contract = new ProcessStartJobModel
                        {
                            ProcessId = scheduler.WorkflowSchemaId.Value,
                            StartType = WorkflowStartTypes.SchedulerStart,
                            Schedule = serviceModel
                        };
                        var cronExpression = Cron2QuartzNet.CronConverter.ToQuartz(scheduler.ScheduleType.CronExpression.NormalizeCronExpression());
                        await _quartzService.AddPeriodicShedulerByCronAsync<Master.QuartzJobs.SchedulerJobs.ProcessStartJob>(jobKey, cronExpression, timeZone, contract, false);
                    }
                    break;
            }
        }

        /// <summary>
        /// Returns null when the scheduler's key has no job or no pending trigger; otherwise the
        /// earliest next fire time as a UTC DateTime.
        /// </summary>
        public async Task<DateTime?> GetNextExecutionTimeAsync(long schedulerId) =>
            (await _quartzService.GetNextFireTimeByJobKeyAsync(CreateShedulerJobKey(schedulerId)))?.UtcDateTime;

        public async Task RemoveJobAsync(long schedulerId)
        {
            await _quartzService.InterruptAndDeleteJobByJobKeyAsync(CreateShedulerJobKey(schedulerId));
        }

        public async Task ScheduleCalendarJobAsync(ScheduleServiceModel scheduler)
        {
            var calendarTimes = scheduler.CalendarData;
            // CalendarData is a ';'-separated list of dates, parsed with the current culture and
            // sorted ascending so the first match is the nearest.
            var calendarDays = calendarTimes.Split(";").Select(DateTime.Parse).OrderBy(o => o).ToList();
            var localOffset = TimeZoneInfo.Local.GetUtcOffset(_dateTimeProvider.Now);
            var systemOffset = TimeSpan.FromHours(scheduler.AuthorTimeZoneOffset);
            // This offset converts author-local times to server-local ones: an author at +3 and a
            // server at +1 give 2 hours, so 09:00 for the author becomes 07:00 on the server.
            var offset = systemOffset - localOffset;
            var authorCurrentDate = _dateTimeProvider.Now.AddHours(scheduler.AuthorTimeZoneOffset).Date;
            // The author's today, or the first listed date after it, is chosen; a result of
            // default(DateTime) means no date is left and nothing is scheduled.
            var currentCalendarDate = calendarDays.FirstOrDefault(f => f >= authorCurrentDate);

            if (currentCalendarDate != default(DateTime))
            {
                var calendarStartTimesData = scheduler.CalendarStartTimes;
                // CalendarStartTimes is a ','-separated list of TimeSpan values, sorted so Find
                // returns the earliest qualifying one.
                var calendarStartTimes = calendarStartTimesData.Split(",").Select(TimeSpan.Parse).OrderBy(o => o).ToList();
                var authorNow = _dateTimeProvider.Now.AddHours(scheduler.AuthorTimeZoneOffset);
                // This checks against currentCalendarDate, so on a later calendar date every
                // start time is still ahead.
                var nextTime = calendarStartTimes.Find(f => currentCalendarDate.Date.Add(f) > authorNow);
                DateTime? nextTriggerTime = null;

                // default(TimeSpan) is Find's not-found result.
                if (nextTime != default(TimeSpan))
                {
                    nextTriggerTime = currentCalendarDate.Date.Add(nextTime) - offset;
                }
                else
                {
                    // No start time is left today, so the next listed date from tomorrow on is
                    // used with its earliest start time. For example, with times 09:00 and 18:00
                    // and the author at 19:00, the job gets 09:00 on the next listed date, minus
                    // the offset.
                    currentCalendarDate = calendarDays.Find(f => f >= authorCurrentDate.AddDays(1));

                    if (currentCalendarDate != default(DateTime) && calendarStartTimes.Count > 0)
                    {
                        nextTriggerTime = currentCalendarDate.Date.Add(calendarStartTimes[0]) - offset;
                    }
                }

                if (nextTriggerTime.HasValue)
                {
                    // This is the same key as in cron mode, so the one-shot job replaces any
                    // earlier job of this scheduler.
                    var jobKey = CreateShedulerJobKey(scheduler.SchedulerId);

                    if (scheduler.WorkDefinitionId is not null)
                    {
                        var contract = new WorkItemStartJobModel
                        {
                            BlockId = null,
                            ProcessId = null,
                            ParamsForSend = null,
                            StartType = StartType.Calendar,
                            WorkDefinitionId = scheduler.WorkDefinitionId.Value,
                            Schedule = scheduler
                        };
                        // A parsed date without zone information has Unspecified kind, which the
                        // DateTimeOffset constructor in QuartzService reads as server-local time,
                        // matching the offset correction above.
                        await _quartzService.FireAndForgetWithStartTimeAsync<Master.QuartzJobs.SchedulerJobs.WorkItemStartJob>(nextTriggerTime.Value, jobKey, contract);
                    }
                    else if (scheduler.WorkflowSchemaId is not null)
                    {
                        var contract = new ProcessStartJobModel
                        {
                            ProcessId = scheduler.WorkflowSchemaId.Value,
                            StartType = WorkflowStartTypes.SchedulerStart,
                            Schedule = scheduler
                        };
                        await _quartzService.FireAndForgetWithStartTimeAsync<Master.QuartzJobs.SchedulerJobs.ProcessStartJob>(nextTriggerTime.Value, jobKey, contract);
                    }
                }
            }
        }

        public async Task<List<SchedulerModelEdit>> GetByTypeAsync(long scheduleTypeId, bool onlyActive = true)
        {
            // With onlyActive false, the IsActive filter has no effect and every scheduler of the
            // type is returned.
            var schedulers = await _databaseFactory.QueryAsync<Scheduler, List<Scheduler>>(x => 
            x.Where(x => x.ScheduleDefinition.Id == scheduleTypeId && (!onlyActive || x.IsActive == true))
            .Include(x => x.ScheduleDefinition).ToListAsync());

            return _mapper.Map<List<SchedulerModelEdit>>(schedulers);
        }

        private static JobKey CreateShedulerJobKey(long schedulerId) => new JobKey($"scheduler_{schedulerId}", "masterScheduler");
    }
}
