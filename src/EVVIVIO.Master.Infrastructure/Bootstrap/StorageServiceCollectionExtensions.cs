using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services.ClientInfoService;
using EVVIVIO.Master.BusinessLogic.Services;
using EVVIVIO.Master.BusinessLogic.Services.ClientInfoService;
using EVVIVIO.Master.NuGetServer.Core.Services;
using EVVIVIO.Master.NuGetServer.Core.Services.Indexing;
using EVVIVIO.Master.NuGetServer.Services.Content;
using EVVIVIO.Master.NuGetServer.Services.Metadata;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace EVVIVIO.Master.Infrastructure.Bootstrap;

public static class StorageServiceCollectionExtensions
{
    /// <summary>
    /// The warehouse (outside storage of files): IWarehouseSettingsProvider,
    /// IWarehouseSettingsToEntityService, IWarehouseConnectionFactory.
    /// </summary>
    public static IServiceCollection AddAppWarehouse(this IServiceCollection services) => services
        .AddScoped<EVVIVIO.Master.BusinessLogic.Abstractions.Services.IWarehouseSettingsProvider, EVVIVIO.Master.BusinessLogic.Services.WarehouseSettingsProvider>()
        .AddScoped<EVVIVIO.Master.BusinessLogic.Abstractions.Services.IWarehouseSettingsToEntityService, EVVIVIO.Master.BusinessLogic.Services.WarehouseSettingsToEntityService>()
        .AddScoped<IWarehouseConnectionFactory, WarehouseConnectionFactory>();

    /// <summary>
    /// The NuGet feed (/api/nuget/v3), its screens and the personal access tokens.
    /// </summary>
    public static IServiceCollection AddNugetServices(this IServiceCollection services) => services
        .AddHttpContextAccessor()
        .AddScoped<IPersonalAccessTokenService, PersonalAccessTokenService>()
        .AddScoped<IPackageIndexingService, PackageIndexingService>()
        .AddScoped<IPackageMetadataService, PackageMetadataService>()
        .AddScoped<IPackageContentService, PackageContentService>()
        .AddScoped<INugetDependencyListService, NugetDependencyListService>();

    /// <summary>
    /// The stores of what agents and hosts report about their machine (in the database).
    /// </summary>
    public static IServiceCollection AddClientInfoStorageServices(this IServiceCollection services, IConfiguration configuration) => services
        .AddScoped<IAgentInfoStorageService, AgentInfoStorageService>()
        .AddScoped<IHostInfoStorageService, HostInfoStorageService>();
}
