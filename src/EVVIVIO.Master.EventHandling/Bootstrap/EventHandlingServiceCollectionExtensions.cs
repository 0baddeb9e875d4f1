using EVVIVIO.Master.BusinessLogic.Abstractions.Services.EventHandling;
using EVVIVIO.Master.EventHandling.Abstractions.Services;
using EVVIVIO.Master.EventHandling.Abstractions.Services.Internal;
using EVVIVIO.Master.EventHandling.Services;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace EVVIVIO.Master.EventHandling.Bootstrap;

public static class EventHandlingServiceCollectionExtensions
{
    /// <summary>
    /// The event bus and the in-process message streams (one per message type), one per process so
    /// that their subscriptions are shared; the database publishes the state messages of work items,
    /// workflow runs and data queue items through the interceptor.
    /// </summary>
    public static IServiceCollection AddEventHandling(this IServiceCollection services)
    {
        services.TryAddSingleton<IEventBus, EventBus>();
        services.TryAddSingleton(typeof(InternalEventObservable<>));
        services.TryAddEnumerable(ServiceDescriptor.Singleton<IInterceptor, EntityStateChangeInterceptor>());
        services.TryAddScoped<EventHandlerRunner>();
        return services;
    }

    /// <summary>
    /// The event bus with the event subscription, event type and event log services.
    /// </summary>
    public static IServiceCollection AddEventHandling(this IServiceCollection services, IConfiguration configuration)
    {
        services.AddEventHandling();
        services.TryAddScoped<IEventSubscriptionService, EventSubscriptionService>();
        services.TryAddScoped<ICustomEventTypeService, CustomEventTypeService>();
        services.TryAddScoped<IEventLogService, EventLogService>();
        return services;
    }
}
