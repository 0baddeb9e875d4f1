/*
 * Drives QuartzService against a fresh in-memory Quartz scheduler and reads that scheduler back.
 * The first test checks that adding a cron job under an existing key replaces its earlier
 * schedule. The second checks that clearing a group removes only that group's jobs.
 */
using Master.Common;
using Master.QuartzJobs.UserBlockJobs;
using Master.Services;
using Microsoft.Extensions.Logging.Abstractions;
using Quartz;
using Quartz.Impl;
using Quartz.Impl.Matchers;

namespace Master.Tests.Startup;

/// <summary>
/// Start-up clears a group of jobs and then schedules its periodic jobs by cron (Startup.Configure).
/// </summary>
[Collection("Database")]
public class QuartzServiceTests
{
    private static async Task<(QuartzService Service, IScheduler Scheduler)> CreateAsync()
    {
        // Quartz's own logging goes to the null logger factory, so the tests write no scheduler
        // log output.
        Quartz.Logging.LogContext.SetCurrentLogProvider(Microsoft.Extensions.Logging.Abstractions.NullLoggerFactory.Instance);
        // StdSchedulerFactory hands out schedulers by instance name, so a unique name gives each
        // test its own scheduler. The service and the test then get that same scheduler from the
        // one factory.
        var factory = new StdSchedulerFactory(new System.Collections.Specialized.NameValueCollection
        {
            ["quartz.scheduler.instanceName"] = "test-" + Guid.NewGuid().ToString("N")
        });
        var service = new QuartzService(factory, new DateTimeProvider(), NullLogger<QuartzService>.Instance);
        return (service, await factory.GetScheduler());
    }

    [Fact]
    public async Task Periodic_job_gets_the_cron_and_replaces_the_previous_schedule()
    {
        var (service, scheduler) = await CreateAsync();

        await service.AddPeriodicShedulerByCronAsync<UserBlockJob>(UserBlockJob.Key, QuartzCronGenerator.CronExpression.EveryNMinutes(5));
        // Registering the same key twice must leave one trigger, the second. EveryDayAt(1, 30)
        // becomes second 0, minute 30, hour 1, any day of the month and week.
        await service.AddPeriodicShedulerByCronAsync<UserBlockJob>(UserBlockJob.Key, QuartzCronGenerator.CronExpression.EveryDayAt(1, 30));

        var trigger = Assert.Single(await scheduler.GetTriggersOfJob(UserBlockJob.Key));
        Assert.Equal("0 30 1 ? * *", Assert.IsAssignableFrom<ICronTrigger>(trigger).CronExpressionString);
        // Shutting down stops the scheduler's threads once the test is done.
        await scheduler.Shutdown();
    }

    [Fact]
    public async Task Clearing_a_group_removes_its_jobs_only()
    {
        var (service, scheduler) = await CreateAsync();
        // The kept job sits in group "masterScheduler", which must differ from
        // UserBlockJob.Key.Group for the test to mean anything.
        var other = new JobKey("kept", "masterScheduler");
        await service.AddPeriodicShedulerByCronAsync<UserBlockJob>(UserBlockJob.Key, QuartzCronGenerator.CronExpression.EveryNSeconds(15));
        await service.AddPeriodicShedulerByCronAsync<UserBlockJob>(other, QuartzCronGenerator.CronExpression.EveryNSeconds(15));

        await service.ClearAllJobsByGroupAsync(UserBlockJob.Key.Group);

        Assert.Empty(await scheduler.GetJobKeys(GroupMatcher<JobKey>.GroupEquals(UserBlockJob.Key.Group)));
        Assert.True(await scheduler.CheckExists(other));
        await scheduler.Shutdown();
    }
}
