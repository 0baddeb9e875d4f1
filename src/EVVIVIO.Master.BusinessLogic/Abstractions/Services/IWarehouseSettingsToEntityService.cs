using EVVIVIO.Master.Common.Enums.WarehouseStatic;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

public interface IWarehouseSettingsToEntityService
{
    /// <summary>
    /// Makes the warehouse setting the storage of the entity type.
    /// </summary>
    Task UpdateAsync(WarehouseEntities entity, long warehouseSettingId);
}
