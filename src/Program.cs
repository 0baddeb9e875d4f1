/*
 * Sets up NLog from nlog.config, raises the thread pool's minimum worker threads, then builds and
 * runs the web host until it stops. Any startup or runtime exception is logged and rethrown, and
 * NLog is always shut down on exit. CreateWebHostBuilder layers configuration sources chosen by
 * machine name and disables DI scope validation. It wires in Startup and routes all logging
 * through NLog.
 */
namespace Master;

using System;
using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using EVVIVIO.Master.BusinessLogic;
using NLog;
using NLog.Web;
using Microsoft.Extensions.Configuration;

public class Program
{
    public static void Main(string[] args)
    {
        var logger = NLog.LogManager
            .Setup()
            .LoadConfigurationFromFile("nlog.config")
            .GetCurrentClassLogger();

        ThreadPool.GetMinThreads(out var workerThreads, out var completionPortThreads);
        logger.Info($"ThreadPool default values was workerThreads:{workerThreads} and completionPortThreads:{completionPortThreads}");

        // Sets the worker-thread minimum to 60 and keeps the I/O completion minimum unchanged, so
        // bursts of blocking work get threads without waiting for the pool's gradual thread
        // injection. The values are read back afterwards because the request can be refused.
        ThreadPool.SetMinThreads(60, completionPortThreads);
        ThreadPool.GetMinThreads(out workerThreads, out completionPortThreads);

        logger.Info($"ThreadPool current values is workerThreads:{workerThreads} and completionPortThreads:{completionPortThreads}");
        try
        {
            logger.Debug("init main");
            var host = CreateWebHostBuilder(args).Build();
            // Resolving RuntimeContext before Run forces the container to construct it up front,
            // so a resolution failure throws into the catch below. The scope stays open for the
            // host's whole lifetime because Run blocks inside it.
            using (var scope = host.Services.CreateScope())
            {
                var runtimeContext = scope.ServiceProvider.GetRequiredService<RuntimeContext>();
                
                host.Run();
            }
        }
        catch (Exception exception)
        {
            logger.Error(exception, exception.Message);
            // A bare throw keeps the original stack trace after the error has been logged.
            throw;
        }
        finally
        {
            // Flushes and closes the NLog targets, so messages logged just before a crash are not
            // lost.
            LogManager.Shutdown();
        }
    }

    public static IWebHostBuilder CreateWebHostBuilder(string[] args)
    {
        // Because ValidateScopes is false, scoped services resolved from the root provider do not
        // throw.
        return WebHost
            .CreateDefaultBuilder(args)
            .ConfigureAppConfiguration((_, configurationBuilder) =>
            {
                // COMPUTERNAME takes precedence and MachineName is the fallback; on host WEB1 the
                // optional file appsettings.WEB1.json is loaded.
                var computerName = Environment.GetEnvironmentVariable("COMPUTERNAME");
                if (string.IsNullOrWhiteSpace(computerName))
                {
                    computerName = Environment.MachineName;
                }

                // Later sources override earlier ones. EVVIVIO_-prefixed variables therefore win
                // over the per-host JSON, and featureconfiguration.json wins over everything. That
                // file is also re-read when it changes on disk.
                configurationBuilder
                    .AddEnvironmentVariables()
                    .AddJsonFile($"appsettings.{computerName}.json", optional: true)
                    .AddEnvironmentVariables(prefix: "EVVIVIO_")
                    .AddJsonFile("featureconfiguration.json", optional: true, reloadOnChange: true);
            })
            .UseDefaultServiceProvider(options => options.ValidateScopes = false)
            .UseStartup<Startup>()
            .ConfigureLogging(logging =>
            {
                // Removing the default providers leaves UseNLog as the only sink, and the Trace
                // minimum hands all level filtering to nlog.config.
                logging.ClearProviders();
                logging.SetMinimumLevel(Microsoft.Extensions.Logging.LogLevel.Trace);
            })
            .UseNLog()
            .UseWebRoot("wwwroot");
    }
}
