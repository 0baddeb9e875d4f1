using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Infrastructure.Database;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace EVVIVIO.Master.Infrastructure.Bootstrap;

public static class DatabaseServiceCollectionExtensions
{
    /// <summary>
    /// The database context on PostgreSQL, with the connection string "DefaultConnection".
    /// </summary>
    public static IServiceCollection AddAppDatabases(this IServiceCollection services, IConfiguration configuration)
    {
        services.AddDbContextFactory<MasterDbContext>(options =>
            options.UseNpgsql(configuration.GetConnectionString("DefaultConnection")), ServiceLifetime.Singleton);
        services.AddScoped<IDbInitializer, DbInitializer>();
        return services;
    }

    public static IServiceCollection RegisterDbFactory(this IServiceCollection services, IConfiguration configuration)
    {
        services.AddSingleton<IMasterDatabaseFactory, MasterDatabaseFactory>();
        return services;
    }
}
