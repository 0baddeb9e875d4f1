using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.BusinessLogic.Services;
using EVVIVIO.Master.Common.Extensions;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using EVVIVIO.Master.Common.Services.Abstractions;
using Master.Services;

namespace EVVIVIO.Master.Infrastructure.Bootstrap;

public static class ClusterServiceCollectionExtensions
{
    /// <summary>
    /// IDistributedCache: Redis in a cluster (Startup registers it there), process memory on a
    /// single node.
    /// </summary>
    public static IServiceCollection AddDistributedCache(this IServiceCollection services, IConfiguration configuration)
    {
        if (!configuration.IsCluster())
        {
            services.AddDistributedMemoryCache();
        }
        return services;
    }

    /// <summary>
    /// In a cluster, checks that the Redis connection string is there, since the cache, the locks,
    /// sign-in state and user activity all need it.
    /// </summary>
    public static IServiceCollection AddAppRedis(this IServiceCollection services, IConfiguration configuration)
    {
        if (configuration.IsCluster() && string.IsNullOrEmpty(configuration.GetRedisConnectionString()))
        {
            throw new InvalidOperationException("Cluster:Enabled is set but ConnectionStrings:RedisConnection is empty.");
        }
        return services;
    }

    /// <summary>
    /// The registry of agent hub connections (in Redis for a cluster, in memory on a single node)
    /// and the start-up release of what a previous run of a single node left taken.
    /// </summary>
    public static IServiceCollection AddAppClusterServices(this IServiceCollection services, IConfiguration configuration)
    {
        services.AddScoped<IFreeResourcesService, FreeResourcesService>();
        if (configuration.IsCluster())
        {
            services.AddSingleton<IAgentHubConnectionService<long>, RedisAgentHubConnectionService<long>>();
        }
        else
        {
            services.AddSingleton<IAgentHubConnectionService<long>, AgentHubConnectionService<long>>();
        }
        return services;
    }
}
