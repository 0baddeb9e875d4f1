/*
 * Holds one WarehouseEntities value. If it is never set, it keeps the enum's default (zero)
 * member.
 */
using EVVIVIO.Master.Common.Enums.WarehouseStatic;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Models.StoredEntity;

public class StorableEntitiesMigratorSettings
{
    public WarehouseEntities WarehouseEntity { get; set; }
}
