/*
 * Points an entity type at the warehouse setting that stores its files, all inside one
 * transaction. The setting must exist first. Then the single link row for that entity type is
 * either created or repointed, and the commit saves it.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Enums.WarehouseStatic;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Infrastructure.Exceptions;
using EVVIVIO.Master.Common.Models.Entities;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// Records which warehouse setting stores the files of each entity type.
/// </summary>
public class WarehouseSettingsToEntityService(IMasterDatabaseFactory databaseFactory) : IWarehouseSettingsToEntityService
{
    public Task UpdateAsync(WarehouseEntities entity, long warehouseSettingId) => databaseFactory.RunInTransactionAsync(async db =>
    {
        _ = await db.FindAsync<WarehouseSetting>(w => w.Id == warehouseSettingId)
            ?? throw new ItemNotFoundException($"Warehouse setting {warehouseSettingId} not found");
        // At most one link per entity type is kept: an existing row is repointed instead of adding
        // a second one.
        var link = await db.FindAsync<WarehouseSettingToEntity>(l => l.Entity == entity);
        if (link == null)
        {
            db.Insert(new WarehouseSettingToEntity { Entity = entity, WarehouseSettingId = warehouseSettingId });
        }
        else
        {
            link.WarehouseSettingId = warehouseSettingId;
        }

        await db.CommitAsync();
    });
}
