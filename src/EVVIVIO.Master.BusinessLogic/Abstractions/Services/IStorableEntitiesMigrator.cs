using EVVIVIO.Master.Common.Enums.WarehouseStatic;
using EVVIVIO.Master.Common.Models.Entities;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

/// <summary>
/// Moves the stored files of an entity type to a warehouse.
/// </summary>
public interface IStorableEntitiesMigrator
{
    Task MigrateAsync(WarehouseEntities entity, WarehouseSetting target, CancellationToken cancellationToken);
}
