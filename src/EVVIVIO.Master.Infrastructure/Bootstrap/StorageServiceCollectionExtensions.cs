using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace EVVIVIO.Master.Infrastructure.Bootstrap;

/// <summary>
/// Registration steps whose services are not written yet: each joins its step when it is.
/// </summary>
public static class StorageServiceCollectionExtensions
{
    /// <summary>
    /// The warehouse (outside storage of files): IWarehouseSettingsProvider,
    /// IWarehouseSettingsToEntityService; IWarehouseConnectionFactory joins when it is written.
    /// </summary>
    public static IServiceCollection AddAppWarehouse(this IServiceCollection services) => services
        .AddScoped<EVVIVIO.Master.BusinessLogic.Abstractions.Services.IWarehouseSettingsProvider, EVVIVIO.Master.BusinessLogic.Services.WarehouseSettingsProvider>()
        .AddScoped<EVVIVIO.Master.BusinessLogic.Abstractions.Services.IWarehouseSettingsToEntityService, EVVIVIO.Master.BusinessLogic.Services.WarehouseSettingsToEntityService>();

    /// <summary>
    /// The NuGet feed: IPersonalAccessTokenService, IPackageIndexingService, IPackageMetadataService.
    /// </summary>
    public static IServiceCollection AddNugetServices(this IServiceCollection services) => services;

    /// <summary>
    /// The stores of what agents and hosts report about their machine: IAgentInfoStorageService,
    /// IHostInfoStorageService.
    /// </summary>
    public static IServiceCollection AddClientInfoStorageServices(this IServiceCollection services, IConfiguration configuration) => services;
}
