namespace EVVIVIO.Master.BusinessLogic.Abstractions.Models;

/// <summary>
/// The changed path of a stored warehouse setting; its name and type stay as stored.
/// </summary>
public class WarehouseSettingsModelEdit
{
    public long Id { get; set; }

    public string Path { get; set; } = null!;
}
