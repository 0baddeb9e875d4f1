using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace EVVIVIO.Master.Infrastructure.Bootstrap;

/// <summary>
/// Startup's data-access steps besides the context and the factory. Every query goes through
/// IMasterDatabaseFactory as LINQ over the one database context on PostgreSQL, so there are no
/// per-entity selectors, custom query providers or engine-specific SQL texts to register.
/// </summary>
public static class DataAccessServiceCollectionExtensions
{
    public static IServiceCollection RegisterDbSelectors(this IServiceCollection services) => services;

    public static IServiceCollection RegisterCustomQueryProviders(this IServiceCollection services) => services;

    public static IServiceCollection RegisterRawSqlQueries(this IServiceCollection services, IConfiguration configuration) => services;
}
