using EVVIVIO.Master.Common.Enums.WarehouseStatic;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Models;

/// <summary>
/// A warehouse (external file storage) setting to create.
/// </summary>
public class WarehouseSettingsModel
{
    public string Name { get; set; } = null!;

    public string Path { get; set; } = null!;

    public WarehouseProviderType Type { get; set; }
}
