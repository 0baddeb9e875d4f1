namespace EVVIVIO.Master.Common.Enums.WarehouseStatic;

/// <summary>
/// Entities that can be kept in a data warehouse.
/// No caller names a member yet.
/// </summary>
public enum WarehouseEntities
{
}
