/*
 * Registers the database layer: a singleton factory of MasterDbContext instances on PostgreSQL,
 * the scoped initializer, and the singleton IMasterDatabaseFactory, which creates a fresh context
 * for each query or transaction.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Infrastructure.Database;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace EVVIVIO.Master.Infrastructure.Bootstrap;

public static class DatabaseServiceCollectionExtensions
{
    /// <summary>
    /// The database context on PostgreSQL, with the connection string "DefaultConnection" and the
    /// registered interceptors.
    /// </summary>
    public static IServiceCollection AddAppDatabases(this IServiceCollection services, IConfiguration configuration)
    {
        // Interceptors are taken from the provider that builds the options, so every registered
        // IInterceptor is added to every context.
        services.AddDbContextFactory<MasterDbContext>((provider, options) =>
            options.UseNpgsql(configuration.GetConnectionString("DefaultConnection")).AddInterceptors(provider.GetServices<IInterceptor>()), ServiceLifetime.Singleton);
        services.AddScoped<IDbInitializer, DbInitializer>();
        return services;
    }

    /// <summary>
    /// Resolving this factory needs the context factory that AddAppDatabases registers.
    /// </summary>
    public static IServiceCollection RegisterDbFactory(this IServiceCollection services, IConfiguration configuration)
    {
        services.AddSingleton<IMasterDatabaseFactory, MasterDatabaseFactory>();
        return services;
    }
}
