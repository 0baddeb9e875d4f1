using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Enums.WarehouseStatic;
using EVVIVIO.Master.Common.Models.Entities;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// Every stored file of this server is kept in the database (<see cref="StoredFile"/>):
/// <see cref="WarehouseEntities"/> names no entity type and <see cref="WarehouseProviderType"/> no
/// other store, so no file can be moved.
/// </summary>
public class StorableEntitiesMigrator : IStorableEntitiesMigrator
{
    public Task MigrateAsync(WarehouseEntities entity, WarehouseSetting target, CancellationToken cancellationToken) =>
        throw new NotSupportedException($"The files of {entity} cannot be moved to warehouse {target.Name}: this server keeps stored files in the database alone.");
}
