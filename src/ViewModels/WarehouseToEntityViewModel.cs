/*
 * Pairs an id, a name and a WarehouseEntities type with a WarehouseSetting entity.
 */
using EVVIVIO.Master.Common.Enums;
using WarehouseStatic = EVVIVIO.Master.Common.Enums.WarehouseStatic;
using EVVIVIO.Master.Common.Models.Entities;

namespace Master.ViewModels;

public class WarehouseToEntityViewModel
{
    public int Id { get; set; }

    public WarehouseStatic.WarehouseEntities Type { get; set; }

    public string Name { get; set; }

    /// <summary>
    /// Holds the setting entity itself, not its id.
    /// </summary>
    public WarehouseSetting Setting { get; set; }
}
