using EVVIVIO.Master.BusinessLogic.Warehouse;
using EVVIVIO.Master.Common.Enums.WarehouseStatic;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

public interface IWarehouseConnectionFactory
{
    /// <summary>
    /// A connection to the warehouse that stores the files of <typeparamref name="TEntity"/>.
    /// </summary>
    /// <param name="configuration">the provider's configuration as stored in the setting</param>
    Task<WarehouseConnectionHolderBase<TEntity>> GetConnectionAsync<TEntity>(WarehouseProviderType providerType, string configuration)
        where TEntity : class;
}
