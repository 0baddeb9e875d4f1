/*
 * When the host starts, registers custom workflow activities and refreshes event bus
 * subscriptions, each only if its own feature flag is on. Services come from one scope created for
 * this call. Pending events are then handled on a background task that startup does not wait for,
 * and stopping does nothing.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using EVVIVIO.Master.EventHandling.Abstractions.Services;
using EVVIVIO.Master.Infrastructure;
using EVVIVIO.Master.Workflows.Services.Contracts;

namespace Master;

public class StartupService : IHostedService
{
    private readonly IServiceProvider _serviceProvider;

    public StartupService(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
    }

    public async Task StartAsync(CancellationToken cancellationToken)
    {
        using var scope = _serviceProvider.CreateScope();
        if (MasterFeatureManager.IsWorkflowCustomActivity())
        {
            var workflowService = scope.ServiceProvider.GetRequiredService<IWorkflowService>();
            workflowService.RegisterCustomActivities();
        }
        if (MasterFeatureManager.EventSubscriptions())
        {
            var eventBus = scope.ServiceProvider.GetRequiredService<IEventBus>();
            // This is awaited, so host startup waits for the refresh to finish. Passing
            // CancellationToken.None means the startup token cannot cancel it.
            await eventBus.RefreshInternalSubscriptionsAsync(CancellationToken.None);
            // Events left Pending by the last stop are handled in the background.
            _ = Task.Run(() => eventBus.HandlePendingEventsAsync(CancellationToken.None));
        }
    }

    Task IHostedService.StopAsync(CancellationToken cancellationToken)
        => Task.CompletedTask;
}
