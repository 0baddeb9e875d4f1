/*
 * Sets up the application's service container and its startup sequence. ConfigureServices
 * registers MVC, Blazor components, localization, authentication, databases, Quartz, SignalR, the
 * MCP server and API versioning. Configuration.IsCluster() decides whether caches, sign-in state,
 * locks, user activity and stream registries run in process memory or against Redis. The host then
 * calls Configure with resolved services: it initializes the database, resets and recreates Quartz
 * jobs, and builds the HTTP pipeline. Both methods read the Configuration set by the constructor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Blazored.LocalStorage;
using DevExpress.Blazor;
using FluentValidation.AspNetCore;
using Master.Filters;
using Master.Hubs;
using Master.Models.Admin;

using Master.Pages.Common.ModalDialog.Services;
using Master.Services.Extensions;
using Master.Shared;
using Master.McpServer.Data;

using EVVIVIO.Master.BusinessLogic.Abstractions.Auth;
using EVVIVIO.Master.BusinessLogic.Abstractions.Cache;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.BusinessLogic.Auth;
using EVVIVIO.Master.BusinessLogic.Cache;
using EVVIVIO.Master.Infrastructure.Bootstrap;
using EVVIVIO.Master.BusinessLogic.QuartzJobs.BackgroundJobs;
using EVVIVIO.Master.BusinessLogic.Services;
using EVVIVIO.Master.BusinessLogic.Services.Presentation;
using EVVIVIO.Master.BusinessLogic.Services.SignInState;
using EVVIVIO.Master.BusinessLogic.Services.UserActivity;
using EVVIVIO.Master.Common.AgentProxy;
using EVVIVIO.Master.Common.Constants;
using EVVIVIO.Master.Common.Extensions;
using EVVIVIO.Master.Common.Services.Abstractions;
using EVVIVIO.Master.Contracts.Converters;
using EVVIVIO.Master.EventHandling.Bootstrap;
using EVVIVIO.Master.Infrastructure;
using EVVIVIO.Master.Infrastructure.MasterLockLib.Distributed;
using EVVIVIO.Master.Infrastructure.MasterLockLib.Interfaces;
using EVVIVIO.Master.Infrastructure.MasterLockLib.InMemory.SemaphoreSlim;
using EVVIVIO.Master.Workflows.Migrator.Bootstrap;
using QuartzCronGenerator;
using StackExchange.Redis;

using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;

using Microsoft.Extensions.Caching.StackExchangeRedis;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Asp.Versioning;
using Asp.Versioning.ApiExplorer;
using Microsoft.FeatureManagement;
using EVVIVIO.Master.Common.Configuration;

namespace Master;

public class Startup
{
    /// <summary>
    /// Keeps the host's configuration. ConfigureServices and Configure both read it, and
    /// ConfigureServices also registers it as a singleton.
    /// </summary>
    public Startup(IConfiguration configuration)
    {
        Configuration = configuration;
    }

#pragma warning disable CA1822
    public IConfiguration Configuration { get; }
#pragma warning restore CA1822

    // This method gets called by the runtime. Use this method to add services to the container.
    public void ConfigureServices(IServiceCollection services)
    {
        // Feature management is initialized first because MasterFeatureManager.IsAgentMonitoring()
        // is queried further down this method, once for FFmpeg and once in each cluster branch.
        MasterFeatureManager.InitializedFeatureManagement(Configuration);
        // Registers the converter process-wide through TypeDescriptor. Any code that gets a
        // converter for NuGetVersion via TypeDescriptor.GetConverter then receives
        // NuGetVersionTypeConverter.
        TypeDescriptor.AddAttributes(typeof(NuGet.Versioning.NuGetVersion), new TypeConverterAttribute(typeof(NuGetVersionTypeConverter)));
        services.AddHostedService<StartupService>();
        services.AddAppMvc();
        // A factory is used so the string localizer can be resolved from the container when
        // MvcOptions are built. A plain options lambda would have no access to services.
        services.AddSingleton<IConfigureOptions<MvcOptions>>(sp =>
        {
            var localizer = sp.GetRequiredService<IStringLocalizer<SharedResource>>();
            return new ConfigureOptions<MvcOptions>(options =>
            {
                // AddService takes the filter instance from the container, so it depends on the
                // scoped ValidationAuditActionFilter registration near the end of this method.
                options.Filters.AddService<ValidationAuditActionFilter>();
                var provider = options.ModelBindingMessageProvider;
                // The attempted value and field name become format arguments of the
                // AttemptedValueIsInvalid resource string. Model binding errors therefore appear
                // in the current culture instead of the framework's default English text.
                provider.SetAttemptedValueIsInvalidAccessor(
                    (value, fieldName) => localizer["AttemptedValueIsInvalid", value, fieldName]);
                // The argument is discarded, so every non-null binding failure gets the same
                // localized required-value message.
                provider.SetValueMustNotBeNullAccessor(
                    _ => localizer["Data_Value_RequiredErrorMessage"]);
            });
        });
        services.AddRazorComponents().AddInteractiveServerComponents();
        // DevExpress components render with Bootstrap 5 markup at the medium size.
        services.AddDevExpressBlazor(options => {
            options.BootstrapVersion = DevExpress.Blazor.BootstrapVersion.v5;
            options.SizeMode = DevExpress.Blazor.SizeMode.Medium;
        });

        // Values saved to browser local storage are written as indented JSON.
        services.AddBlazoredLocalStorage(
            config =>
                config.JsonSerializerOptions.WriteIndented = true
        );
        services.AddCascadingAuthenticationState();
        // Scoped, so each Blazor circuit or request gets its own app state and modal dialog
        // service.
        services.AddScoped<IAppState, AppStateDb>();
        services.AddScoped<IModalDialogService, ModalDialogService>();
        services.AddFluentValidationClientsideAdapters();
        services.AddAppLocalization();
        services.ConfigureAppLimits();
        services.AddAppRateLimiter();
        services.ConfigureAppCookiePolicy();
        services.AddAppQuartz(Configuration);
        services.AddFeatureFlagsManagment(Configuration);

        services.AddAppDatabases(Configuration);

        // Single node: each IMemoryCacheService type is served by MemoryCacheService, so cached
        // entries live only in this process. The else branch binds the same interfaces to
        // DistributedCacheService over Redis, so all nodes see the same entries.
        if (!Configuration.IsCluster())
        {
            #region SingleNode
            services.AddMemoryCache();
            services.AddSingleton<IMemoryCacheService<List<EVVIVIO.Master.Common.Filters.FilterTypeDescription>>, MemoryCacheService<List<EVVIVIO.Master.Common.Filters.FilterTypeDescription>>>();
            services.AddSingleton<IMemoryCacheService<EVVIVIO.Master.BusinessLogic.Abstractions.UserAuth.MasterUserCache>, MemoryCacheService<EVVIVIO.Master.BusinessLogic.Abstractions.UserAuth.MasterUserCache>>();

            services.AddSingleton<IMemoryCacheService<EVVIVIO.Master.BusinessLogic.Abstractions.WorkflowToken.WorkflowCancellationCache>, MemoryCacheService<EVVIVIO.Master.BusinessLogic.Abstractions.WorkflowToken.WorkflowCancellationCache>>();
            services.AddSingleton<IMemoryCacheService<EVVIVIO.Master.EventHandling.Services.EventSubscriptionCache>, MemoryCacheService<EVVIVIO.Master.EventHandling.Services.EventSubscriptionCache>>();
            services.AddSingleton<IMemoryCacheService<string>, MemoryCacheService<string>>();
            services.AddSingleton<IMemoryCacheService<byte[]>, MemoryCacheService<byte[]>>();

            // A singleton, so one sign-in state store is shared by all users of this process.
            services.AddSingleton<ISignInStateService, SignInStateDictionaryService>();
            #endregion
        }
        else
        {
            #region Multi-Node
            // Every key written through IDistributedCache is prefixed with MasterUserCache_. This
            // covers all six DistributedCacheService registrations below, not only the user cache.
            services.AddStackExchangeRedisCache(options =>
            {
                options.Configuration = Configuration.GetConnectionString("RedisConnection");
                options.InstanceName = "MasterUserCache_";
            });
            services.AddSingleton<IMemoryCacheService<List<EVVIVIO.Master.Common.Filters.FilterTypeDescription>>, DistributedCacheService<List<EVVIVIO.Master.Common.Filters.FilterTypeDescription>>>();
            services.AddSingleton<IMemoryCacheService<EVVIVIO.Master.BusinessLogic.Abstractions.UserAuth.MasterUserCache>, DistributedCacheService<EVVIVIO.Master.BusinessLogic.Abstractions.UserAuth.MasterUserCache>>();
            services.AddSingleton<IMemoryCacheService<EVVIVIO.Master.BusinessLogic.Abstractions.WorkflowToken.WorkflowCancellationCache>, DistributedCacheService<EVVIVIO.Master.BusinessLogic.Abstractions.WorkflowToken.WorkflowCancellationCache>>();
            services.AddSingleton<IMemoryCacheService<EVVIVIO.Master.EventHandling.Services.EventSubscriptionCache>, DistributedCacheService<EVVIVIO.Master.EventHandling.Services.EventSubscriptionCache>>();
            services.AddSingleton<IMemoryCacheService<string>, DistributedCacheService<string>>();
            services.AddSingleton<IMemoryCacheService<byte[]>, DistributedCacheService<byte[]>>();

            // Sign-in state is kept in Redis so a user's state is visible on whichever node
            // handles the next request.
            services.AddSingleton<ISignInStateService, SignInStateRedisService>();
            #endregion
        }

        // Scoped, but it consumes whichever singleton cache implementation the branch above
        // selected.
        services.AddScoped<IMasterUserCacheService, MasterUserCacheService>();

        // TokenService is registered once per scope and both interfaces forward to it. Within one
        // scope, ITokenIssuer and ITokenRevocationService therefore resolve to the same instance
        // and share its state.
        services.AddScoped<TokenService>();
        services.AddScoped<ITokenIssuer>(sp => sp.GetRequiredService<TokenService>());
        services.AddScoped<ITokenRevocationService>(sp => sp.GetRequiredService<TokenService>());
        
        services.AddAppSecurityConfiguration(Configuration);
        services.AddAppIdentity(Configuration);
        services.RegisterDbSelectors().RegisterCustomQueryProviders().RegisterRawSqlQueries(Configuration).RegisterDbFactory(Configuration);
        services.AddCredentialManager();
        services.AddEncryptionService();
        services.AddActiveDirectorySettingsService();
        services.AddAuthenticationServices(Configuration);
        services.AddAppAuthentication(Configuration);
        services.AddDistributedCache(Configuration);
        services.AddAppAuthorization();
        services.AddAppCorsPolicy();
        services.AddAppSignalR(Configuration);
        services.AddAppDataProtection(Configuration);
        services.AddAppSwagger(Configuration);
        services.AddSingleton(Configuration);
        services.AddHttpContextAccessor();
        services.RegisterHttpClient();
        services.AddRobotServices(Configuration);
        services.AddValidationServices();
        services.AddAppComponents(Configuration);
        services.AddAppWarehouse();
        services.AddOTel(Configuration);
        services.AddEventHandling();
        services.ConfigureForwardHeaders(Configuration);
        
        // A missing Streaming section yields a default StreamingOptions rather than null. The same
        // instance is registered and also captured by the stream registry factories below.
        StreamingOptions streamingOptions = Configuration.GetSection("Streaming").Get<StreamingOptions>() ?? new StreamingOptions();
        services.AddSingleton(streamingOptions);
        // FFmpeg binaries are registered only when agent monitoring is enabled. Any exception from
        // that registration is caught and ignored, and service registration continues.
        if (MasterFeatureManager.IsAgentMonitoring())
        {
            try
            {
                FFmpegBinariesHelper.RegisterFFmpegBinaries();
            }
            catch (Exception)
            {
            }
        }

        // This second cluster check picks the lock provider, the user activity tracker and, with
        // agent monitoring, the stream registry.
        if (!Configuration.IsCluster())
        {
            services.AddSingleton<IMasterLockProvider, SemaphoreSlimLockProvider>();
            services.AddSingleton<IUserActivityService, UserActivitySingleNodeService>();
            if (MasterFeatureManager.IsAgentMonitoring())
            {
                // The factory runs on first resolution of IStreamRegistry. It passes the RTSP
                // connection string and the shared streaming options to the single-node registry.
                services.AddSingleton<IStreamRegistry>(provider =>
                    {
                        var loggerFactory = provider.GetRequiredService<ILoggerFactory>();
                        var isRtspOn = Configuration.GetRtspConnectionString();
                        return new AgentNativeSingleStreamRegistry(isRtspOn, loggerFactory, streamingOptions);
                    }
                );
            }
        }
        else
        {
            services.AddSingleton<IMasterLockProvider, RedisLockProvider>();
            services.AddSingleton<IUserActivityService, UserActivityRedisService>();
            // Connect is called here, while services are being registered, not on first
            // resolution. The one multiplexer instance is then handed to every consumer, including
            // the Redis stream registry.
            services.AddSingleton<IConnectionMultiplexer>(ConnectionMultiplexer.Connect(Configuration.GetRedisConnectionString()));
            if (MasterFeatureManager.IsAgentMonitoring())
            {
                services.AddSingleton<IStreamRegistry>(provider =>
                    {
                        var connectionMultiplexer = provider.GetRequiredService<IConnectionMultiplexer>();
                        var loggerFactory = provider.GetRequiredService<ILoggerFactory>();
                        // A configured NodeId is used as given. Otherwise the ID is the machine
                        // name, an underscore and the first 8 hex digits of a new GUID, e.g.
                        // HOST1_3f2a9c1b. Without a configured NodeId, each process start gets a
                        // different ID.
                        var nodeId = !string.IsNullOrEmpty(streamingOptions.NodeId) 
                            ? streamingOptions.NodeId 
                            : Environment.MachineName + "_" + Guid.NewGuid().ToString("N").Substring(0, 8);
                        return new AgentNativeRedisStreamRegistry(connectionMultiplexer, nodeId, Configuration, loggerFactory, streamingOptions);
                    }
                );
            }
        }

        services.AddHostedService<HeartBeat>();
        services.AddHealthChecks();
        services.AddApiExceptionFilter();
        services.AddApiAuditFilter();
        services.AddElsaProcess(Configuration);
        services.AddScoped<IWorkflowListService, WorkflowListService>();
        services.RegisterWorkflowsMigrator();
        services.AddSingleton<ICancellationService, CancellationService>();
        services.AddScoped<ICleanerHostedService, CleanerHostedService>();
        services.AddScoped<IStorableEntitiesMigrator, StorableEntitiesMigrator>();
        services.AddScoped<IStorableEntitiesMigrationService, StorableEntitiesMigrationService>();
        services.AddScoped<ValidationAuditActionFilter>();
        services.AddWorkflowUiServices();
        services.AddQuickGridEntityFrameworkAdapter();

        // MCP Server - Model Context Protocol for AI agents
        services.AddScoped<IMcpRepository, McpRepository>();
        // Exposes the Model Context Protocol server over HTTP. Its tools and resources are
        // discovered from this assembly rather than listed here.
        services.AddMcpServer()
            .WithHttpTransport()
            .WithToolsFromAssembly()
            .WithResourcesFromAssembly();

        services.AddAppRedis(Configuration);
        services.AddAppClusterServices(Configuration);
        // With this set, [ApiController] actions no longer answer 400 automatically on invalid
        // model state. The action or a filter must inspect ModelState itself.
        services.Configure<ApiBehaviorOptions>(options =>
        {
            options.SuppressModelStateInvalidFilter = true;
        });

        // The version is read from a URL segment, requests without one are treated as 1.0, and
        // responses report the supported versions in headers.
        services.AddApiVersioning(config =>
        {
            config.ApiVersionReader = new UrlSegmentApiVersionReader();
            config.DefaultApiVersion = new ApiVersion(1, 0);
            config.AssumeDefaultVersionWhenUnspecified = true;
            config.ReportApiVersions = true;
        })
        .AddApiExplorer(setup =>
        {
            // Explorer group names take the form 'v' plus the version, e.g. 1.0 becomes v1.
            // SubstituteApiVersionInUrl puts the concrete version into documented route templates.
            setup.GroupNameFormat = "'v'VVV";
            setup.SubstituteApiVersionInUrl = true;
        });

        services.AddClientInfoStorageServices(Configuration);
        services.AddHostedService<StartupService>();
        services.AddNugetServices();
        services.AddEventHandling(Configuration);
    }

    // This method gets called by the runtime. Use this method to configure the HTTP request pipeline.
    public void Configure(IApplicationBuilder app, IWebHostEnvironment env, IDbInitializer dbInitializer, EVVIVIO.Master.Workflows.Services.Contracts.IWorkflowResourcesCleaner workflowResourcesCleaner, IFreeResourcesService freeResourcesService,
        IQuartzService quartzService,
        Quartz.ISchedulerFactory scheduleFactory,
        IApiVersionDescriptionProvider provider,
        IFeatureManager featureManager)
    {
        // Configure is synchronous, so each async startup step is blocked on in turn. The database
        // is initialized first so the cleaners and jobs that follow find it ready. An exception
        // from any step escapes Configure and stops startup.
        dbInitializer.InitializeAsync().ConfigureAwait(false).GetAwaiter().GetResult();

        // The DEFAULT group is emptied before the one-off startup jobs are queued below.
        quartzService.ClearAllJobsByGroupAsync("DEFAULT").ConfigureAwait(false).GetAwaiter().GetResult();

        workflowResourcesCleaner.CleanAsync().ConfigureAwait(false).GetAwaiter().GetResult();
        freeResourcesService.StartAsync().ConfigureAwait(false).GetAwaiter().GetResult();

        // These high-priority jobs each run once at startup, separately from any periodic schedule
        // of the same job type below.
        quartzService.FireAndForgetAsync<CheckRobotLicensesValidityJob>(priority: QuartzJobPriority.High)
            .ConfigureAwait(false).GetAwaiter().GetResult();
        quartzService.FireAndForgetAsync<Master.QuartzJobs.SchedulerJobs.CheckSchedulersJob>(priority: QuartzJobPriority.High)
            .ConfigureAwait(false).GetAwaiter().GetResult();
        quartzService.FireAndForgetAsync<Master.QuartzJobs.LogsCleanerJobs.LogsCleanerJob>(priority: QuartzJobPriority.High)
            .ConfigureAwait(false).GetAwaiter().GetResult();
        
        // Check IMAP settings in background during startup
        quartzService.FireAndForgetAsync<Master.QuartzJobs.SchedulerJobs.CheckImapSettingsJob>(priority: QuartzJobPriority.High)
            .ConfigureAwait(false).GetAwaiter().GetResult();
        
        // The masterServices group is emptied before the periodic schedules below are added.
        quartzService.ClearAllJobsByGroupAsync("masterServices")
            .ConfigureAwait(false).GetAwaiter().GetResult();
        // Queued work items are picked up every 15 seconds.
        quartzService.AddPeriodicShedulerByCronAsync<RunWorkItemsFromQueuesJob>(RunWorkItemsFromQueuesJob.Key, CronExpression.EveryNSeconds(15))
            .ConfigureAwait(false).GetAwaiter().GetResult();

        quartzService.AddPeriodicShedulerByCronAsync<Master.QuartzJobs.AgentJobs.CheckConnectedAgentsJob>(Master.QuartzJobs.AgentJobs.CheckConnectedAgentsJob.Key, CronExpression.EveryNMinutes(1))
            .ConfigureAwait(false).GetAwaiter().GetResult();
        
        // Besides the one-off run at startup, license validity is checked daily at hour 0, minute
        // 10.
        quartzService.AddPeriodicShedulerByCronAsync<CheckRobotLicensesValidityJob>(CheckRobotLicensesValidityJob.Key, CronExpression.EveryDayAt(0, 10))
            .ConfigureAwait(false).GetAwaiter().GetResult();
        
        quartzService.AddPeriodicShedulerByCronAsync<CheckQueueItemsTimeOutJob>(CheckQueueItemsTimeOutJob.Key, CronExpression.EveryNMinutes(1))
            .ConfigureAwait(false).GetAwaiter().GetResult();
        
        quartzService.AddPeriodicShedulerByCronAsync<CheckWorkItemsValidityJob>(CheckWorkItemsValidityJob.Key, CronExpression.EveryNMinutes(1))
            .ConfigureAwait(false).GetAwaiter().GetResult();
        
        quartzService.AddPeriodicShedulerByCronAsync<StopWorkItemsWithInvalidLicensesJob>(StopWorkItemsWithInvalidLicensesJob.Key, CronExpression.EveryNMinutes(5))
            .ConfigureAwait(false).GetAwaiter().GetResult();

        // AD groups are synchronized once a day at hour 0, minute 0.
        quartzService.AddPeriodicShedulerByCronAsync<Master.QuartzJobs.SchedulerJobs.SynchronizeAdGroupsJob>(Master.QuartzJobs.SchedulerJobs.SynchronizeAdGroupsJob.Key, CronExpression.EveryDayAt(0, 0))
            .ConfigureAwait(false).GetAwaiter().GetResult();

        // A missing or zero InactiveDays setting disables the user-block job. Otherwise the cron
        // string from CheckCronInterval is passed through unchanged.
        if (Configuration.GetValue<int>("SecurityConfiguration:InactiveDays") != 0)
        {
            quartzService.AddPeriodicShedulerByCronAsync<Master.QuartzJobs.UserBlockJobs.UserBlockJob>(Master.QuartzJobs.UserBlockJobs.UserBlockJob.Key, Configuration.GetValue<string>("SecurityConfiguration:CheckCronInterval"))
                .ConfigureAwait(false).GetAwaiter().GetResult();
        }
        // Working agents are checked every 15 minutes only while the AgentStateChecker feature
        // flag is on at startup. Turning the flag on later does not add the schedule until the
        // next start.
        if (featureManager.IsEnabledAsync("AgentStateChecker").GetAwaiter().GetResult())
        {
            quartzService.AddPeriodicShedulerByCronAsync<CheckWorkingAgentsJob>(CheckWorkingAgentsJob.Key, CronExpression.EveryNMinutes(15))
                .ConfigureAwait(false).GetAwaiter().GetResult();
        }
        quartzService.AddPeriodicShedulerByCronAsync<CleanUpMemoryJob>(CleanUpMemoryJob.Key, CronExpression.EveryNMinutes(1))
            .ConfigureAwait(false).GetAwaiter().GetResult();
        
        quartzService.AddPeriodicShedulerByCronAsync<Master.QuartzJobs.SchedulerJobs.AuditAfterUserSessionTimeOutJob>(Master.QuartzJobs.SchedulerJobs.AuditAfterUserSessionTimeOutJob.Key, CronExpression.EveryNMinutes(1))
            .ConfigureAwait(false);

        // Forwarded headers are processed before the exception handler, HTTPS redirection and
        // endpoints, so those see the forwarded scheme and client address.
        app.UseXForwardedForMitigation();
        app.UseForwardedHeaders();

        // Swagger is exposed only in Development, together with the detailed exception page. Other
        // environments route errors to /Home/Error and send HSTS headers.
        if (env.IsDevelopment())
        {
            app.UseDeveloperExceptionPage();
            app.UseAppSwagger(Configuration, provider);
        }
        else
        {
            app.UseExceptionHandler("/Home/Error");
            app.UseHsts();
        }

        app.UseHttpsRedirection();
        // Endpoints are mapped last, after redirection and error handling are in place.
        app.UseAppEndpoints();
    }
}
