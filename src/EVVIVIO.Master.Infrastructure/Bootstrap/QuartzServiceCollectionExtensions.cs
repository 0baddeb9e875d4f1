using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.BusinessLogic.QuartzJobs.BackgroundJobs;
using Master.Common;
using Master.Services;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Quartz;

namespace EVVIVIO.Master.Infrastructure.Bootstrap;

public static class QuartzServiceCollectionExtensions
{
    /// <summary>
    /// Quartz in memory (jobs are built by the container in a scope of their own run), its hosted
    /// service, the scheduling wrapper, the clock the jobs and schedules read, and the agent
    /// disconnection the agent jobs share. Options of the
    /// "Quartz" section (e.g. "quartz.threadPool.maxConcurrency") are passed to Quartz.
    /// </summary>
    public static IServiceCollection AddAppQuartz(this IServiceCollection services, IConfiguration configuration)
    {
        services.AddSingleton<IDateTimeProvider, DateTimeProvider>();
        services.Configure<QuartzOptions>(configuration.GetSection("Quartz"));
        services.AddQuartz();
        services.AddQuartzHostedService(options => options.WaitForJobsToComplete = true);
        services.AddSingleton<IQuartzService, QuartzService>();
        services.AddScoped<AgentDisconnection>();
        return services;
    }
}
