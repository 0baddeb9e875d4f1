/*
 * Registers the workflow engine, mostly as singletons shared by every request, together with
 * scoped services that live for one scope.
 */
using EVVIVIO.Master.EventHandling.Abstractions.Services.Internal;
using EVVIVIO.Master.Workflows.Core.Engine;
using EVVIVIO.Master.Workflows.Core.Workflows;
using EVVIVIO.Master.Workflows.Services;
using EVVIVIO.Master.Workflows.Services.Contracts;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace EVVIVIO.Master.Infrastructure.Bootstrap;

public static class WorkflowServiceCollectionExtensions
{
    /// <summary>
    /// The workflow engine (activities, runner, progress streams) and the workflow services.
    /// </summary>
    public static IServiceCollection AddElsaProcess(this IServiceCollection services, IConfiguration configuration)
    {
        services.AddSingleton<ActivityRegistry>();
        services.AddSingleton<WorkflowNotificationService>();
        // The interface resolves to the same singleton as the concrete class, so both share one
        // instance and its state.
        services.AddSingleton<IWorkflowNotificationService>(p => p.GetRequiredService<WorkflowNotificationService>());
        services.AddSingleton<WorkflowRunner>();
        // An open generic registration gives each closed type its own single observable, and
        // TryAdd keeps any earlier registration of it.
        services.TryAddSingleton(typeof(InternalEventObservable<>));
        services.AddSingleton<WorkflowResumptions>();
        services.AddScoped<IWorkflowAwaitingStateService, WorkflowAwaitingStateService>();
        services.AddScoped<IWorkflowSchemaService, WorkflowSchemaService>();
        services.AddScoped<IWorkflowService, WorkflowService>();
        services.AddSingleton<ITagService, TagService>();
        services.AddScoped<IWorkflowResourcesCleaner, WorkflowResourcesCleaner>();
        // Provides the IHttpClientFactory that EventHandlerRunner takes in its constructor.
        services.AddHttpClient();
        return services;
    }
}
