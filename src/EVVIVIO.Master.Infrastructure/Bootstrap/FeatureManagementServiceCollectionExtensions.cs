/*
 * Registers feature flag lookup, reading the flags from a single configuration section.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.FeatureManagement;

namespace EVVIVIO.Master.Infrastructure.Bootstrap;

public static class FeatureManagementServiceCollectionExtensions
{
    /// <summary>
    /// IFeatureManager over the "FeatureManagement" section (featureconfiguration.json).
    /// </summary>
    public static IServiceCollection AddFeatureFlagsManagment(this IServiceCollection services, IConfiguration configuration)
    {
        // Only this section is read, so flags defined anywhere else in configuration are not seen.
        services.AddFeatureManagement(configuration.GetSection("FeatureManagement"));
        return services;
    }
}
