/*
 * Wraps a Quartz scheduler, fetched from the factory on every call, to create, replace, stop and
 * query jobs. Each scheduling method builds its job through CreateJobAsync, which first interrupts
 * and deletes any job already stored under the same key. Scheduling an existing key therefore
 * replaces the old job and its triggers instead of failing. A caller's model object goes into the
 * trigger's JobDataMap under "model". One-shot triggers without a key get a GUID name in the
 * "masterFireForget" group. Delete failures are logged and swallowed rather than rethrown.
 */
using Master.Common;

using Microsoft.Extensions.Logging;

using EVVIVIO.Master.BusinessLogic.Abstractions.QuartzAbstractions;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Constants;

using Quartz;
using Quartz.Impl.Matchers;

namespace Master.Services
{
    public class QuartzService : IQuartzService
    {
        private readonly ISchedulerFactory _scheduleFactory;
        private readonly IDateTimeProvider _dateTimeProvider;
        private readonly ILogger _logger;

        public QuartzService(ISchedulerFactory scheduleFactory, IDateTimeProvider dateTimeProvider, ILogger<QuartzService> logger)
        {
            _scheduleFactory = scheduleFactory;
            _dateTimeProvider = dateTimeProvider;
            _logger = logger;
        }

        public async Task ClearAllJobsByGroupAsync(string groupName)
        {
            var scheduler = await _scheduleFactory.GetScheduler().ConfigureAwait(false);

            // Keys are collected once so the same set is both deleted and then interrupted below.
            var jobKeys = await scheduler.GetJobKeys(GroupMatcher<JobKey>.GroupEquals(groupName));

            try
            {
                // DeleteJobs also removes the jobs' triggers; a failure here is only logged, and
                // the interrupt loop still runs.
                await scheduler.DeleteJobs(jobKeys);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error while ClearAllJobsByGroup");
            }

            // Deleting a job does not stop an instance that is already executing, so each key is
            // also interrupted to request cancellation of running instances.
            foreach (var jobKey in jobKeys)
            {
                await scheduler.Interrupt(jobKey);
            }
        }

        public async Task InterruptAndDeleteJobByJobKeyAsync(JobKey jobKey)
        {
            var scheduler = await _scheduleFactory.GetScheduler().ConfigureAwait(false);

            var jobTriggers = await scheduler.GetTriggersOfJob(jobKey);
            // Triggers are paused first so none can start a new instance between interrupting the
            // running one and deleting the job.
            foreach (ITrigger trigger in jobTriggers)
            {
                await scheduler.PauseTrigger(trigger.Key);
            }

            await scheduler.Interrupt(jobKey);

            try
            {
                // Deleting the job removes its triggers too; an error is logged and not rethrown,
                // so a caller such as CreateJobAsync still goes on to schedule the replacement.
                await scheduler.DeleteJobs(new[] { jobKey });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error while InterruptAndDeleteJobByJobKeyAsync");
            }

            var job = scheduler.GetJobDetail(jobKey);
        }

        public async Task AddPeriodicShedulerByCronAsync<TJobFunc>(JobKey jobkey, string cronString, TimeZoneInfo timeZoneInfo = null, object model = null,
            bool ignoreMisfires = false) where TJobFunc : MasterJob, IJob
        {
            var scheduler = await _scheduleFactory.GetScheduler().ConfigureAwait(false);

            var job = await CreateJobAsync<TJobFunc>(jobkey);

            // The trigger takes the job key's own name and group, so each job key has exactly one
            // cron trigger.
            var builder = TriggerBuilder.Create()
                  .WithIdentity(jobkey.Name, jobkey.Group)
                  .WithCronSchedule(cronString, x =>
                  {
                      // With ignoreMisfires, fire times missed (for example while the scheduler
                      // was down) are skipped and the trigger waits for its next regular time;
                      // otherwise Quartz's default cron misfire handling applies.
                      if (ignoreMisfires)
                      {
                          x.WithMisfireHandlingInstructionDoNothing();
                      }

                      // Without a time zone, the cron schedule keeps the builder's default zone.
                      if (timeZoneInfo != null)
                      {
                          x.InTimeZone(timeZoneInfo);
                      }
                  });

            // Model data sits on the trigger, not the job, so it arrives with this trigger's
            // firing through Quartz's merged job data map.
            if (model != null)
            {
                builder.UsingJobData(new JobDataMap
                {
                    { "model", model }
                });
            }

            var trigger = builder.Build();

            await scheduler.ScheduleJob(job, trigger);
        }

        public async Task FireAndForgetAsync<TJobFunc>(JobKey jobKey = null,
            object model = null, QuartzJobPriority priority = QuartzJobPriority.Default) where TJobFunc : MasterJob, IJob
        {
            var scheduler = await _scheduleFactory.GetScheduler().ConfigureAwait(false);

            var job = await CreateJobAsync<TJobFunc>(jobKey);

            // Without a key, the trigger is named by a new GUID in group "masterFireForget" and
            // the job gets a Quartz-generated key; ForJob ties the trigger to whatever key the job
            // ended up with. The priority, cast to int, decides which trigger fires first when
            // several are due at the same moment.
            var builder = TriggerBuilder.Create()
                .WithIdentity(jobKey is null ? Guid.NewGuid().ToString() : jobKey.Name, jobKey is null ? "masterFireForget" : jobKey.Group)
                .WithPriority((int)priority)
                .ForJob(job.Key)
                .StartNow();

            if (model != null)
            {
                builder.UsingJobData(new JobDataMap
                {
                    { "model", model }
                });
            }

            var trigger = builder.Build();

            await scheduler.ScheduleJob(job, trigger);
        }

        public async Task FireAndForgetWithDelayAsync<TJobFunc>(TimeSpan delay, JobKey jobKey = null,
            object model = null, QuartzJobPriority priority = QuartzJobPriority.Default) where TJobFunc : MasterJob, IJob
        {
            var scheduler = await _scheduleFactory.GetScheduler().ConfigureAwait(false);

            var job = await CreateJobAsync<TJobFunc>(jobKey);

            var builder = TriggerBuilder.Create()
                .WithIdentity(jobKey is null ? Guid.NewGuid().ToString() : jobKey.Name, jobKey is null ? "masterFireForget" : jobKey.Group)
                .WithPriority((int)priority)
                .ForJob(job.Key)
                .StartAt(_dateTimeProvider.Now.AddSeconds(delay.TotalSeconds));

            if (model != null)
            {
                builder.UsingJobData(new JobDataMap
                {
                    {"model", model}
                });
            }


            var trigger = builder.Build();

            await scheduler.ScheduleJob(job, trigger);
        }

        public async Task FireAndForgetWithStartTimeAsync<TJobFunc>(DateTime startTime, JobKey jobKey = null,
            object model = null, QuartzJobPriority priority = QuartzJobPriority.Default) where TJobFunc : MasterJob, IJob
        {
            var scheduler = await _scheduleFactory.GetScheduler().ConfigureAwait(false);

            var job = await CreateJobAsync<TJobFunc>(jobKey);

            var builder = TriggerBuilder.Create()
                .WithIdentity(jobKey is null ? Guid.NewGuid().ToString() : jobKey.Name, jobKey is null ? "masterFireForget" : jobKey.Group)
                .WithPriority((int)priority)
                .ForJob(job.Key)
                .StartAt(new DateTimeOffset(startTime));

            if (model != null)
            {
                builder.UsingJobData(new JobDataMap
                {
                    {"model", model}
                });
            }

            var trigger = builder.Build();

            await scheduler.ScheduleJob(job, trigger);
        }

        public async Task<DateTimeOffset?> GetStartTimeByJobKeyAsync(JobKey jobKey)
        {
            var scheduler = await _scheduleFactory.GetScheduler().ConfigureAwait(false);

            var jobTriggers = await scheduler.GetTriggersOfJob(jobKey);

            // Only the first trigger's start time is returned, or null when no trigger comes back.
            return jobTriggers.FirstOrDefault()?.StartTimeUtc;
        }

        public async Task<DateTimeOffset?> GetNextFireTimeByJobKeyAsync(JobKey jobKey)
        {
            var scheduler = await _scheduleFactory.GetScheduler().ConfigureAwait(false);

            var jobTriggers = await scheduler.GetTriggersOfJob(jobKey);

            // Triggers with no further fire time are dropped. The earliest remaining time is
            // returned, or null when none remain, since Min over nullable values yields null for
            // an empty sequence.
            return jobTriggers.Select(t => t.GetNextFireTimeUtc()).Where(t => t.HasValue).Min();
        }

        private async Task<IJobDetail> CreateJobAsync<TJobFunc>(JobKey jobkey) where TJobFunc : MasterJob, IJob
        {
            var scheduler = await _scheduleFactory.GetScheduler().ConfigureAwait(false);

            // Removing an existing job first avoids Quartz rejecting a duplicate key in
            // ScheduleJob, and makes every scheduling call a replace.
            if (jobkey != null && await scheduler.CheckExists(jobkey).ConfigureAwait(false))
            {
                await InterruptAndDeleteJobByJobKeyAsync(jobkey);
            }

            // Without a key, Quartz generates a unique one at Build.
            var job = JobBuilder.Create<TJobFunc>();

            if (jobkey != null)
            {
                job.WithIdentity(jobkey);
            }

            return job.Build();
        }
    }
}
