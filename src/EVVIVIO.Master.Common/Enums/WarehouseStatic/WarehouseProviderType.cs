namespace EVVIVIO.Master.Common.Enums.WarehouseStatic;

/// <summary>
/// Kinds of data warehouse a warehouse setting connects to.
/// No caller names a member yet.
/// </summary>
public enum WarehouseProviderType
{
}
