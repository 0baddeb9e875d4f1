using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.BusinessLogic.Warehouse;
using EVVIVIO.Master.Common.Enums.WarehouseStatic;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// Connections to warehouses. The program knows no warehouse provider (WarehouseProviderType has
/// no members), so every provider type is refused; the connection check reports it as failed.
/// </summary>
public class WarehouseConnectionFactory : IWarehouseConnectionFactory
{
    public Task<WarehouseConnectionHolderBase<TEntity>> GetConnectionAsync<TEntity>(WarehouseProviderType providerType, string configuration)
        where TEntity : class
        => throw new NotSupportedException($"No warehouse provider of type {providerType}.");
}
