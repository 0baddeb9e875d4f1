using EVVIVIO.Master.Common.Models.Interfaces;

namespace EVVIVIO.Master.Common.Models.Entities;

public class WarehouseSetting : IEntity, ISecretEntity
{
    public long Id { get; set; }
    public string Name { get; set; } = null!;
    public string? Path { get; set; }
    public EVVIVIO.Master.Common.Enums.WarehouseStatic.WarehouseProviderType Type { get; set; }
    public string SecretKey => Name;

    /// <summary>
    /// What the warehouse provider connects with: the stored path.
    /// </summary>
    public string Configuration => Path ?? string.Empty;
}
