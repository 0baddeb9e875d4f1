using EVVIVIO.Master.Common.Enums.WarehouseStatic;
using EVVIVIO.Master.Common.Models.Interfaces;

namespace EVVIVIO.Master.Common.Models.Entities;

/// <summary>
/// The warehouse setting that stores the files of an entity type.
/// </summary>
public class WarehouseSettingToEntity : IEntity
{
    public long Id { get; set; }
    public WarehouseEntities Entity { get; set; }
    public long WarehouseSettingId { get; set; }
    public WarehouseSetting WarehouseSetting { get; set; } = null!;
}
