using EVVIVIO.Master.Common.Models.Enums;

namespace Master.ApiModels;

/// <summary>
/// A value for the RPA parameter of a key; the parameter is created when the key is new.
/// </summary>
public class SetDataValueByKeyExtApiInput
{
    public string Key { get; set; } = null!;

    public string Value { get; set; } = null!;

    public string? Description { get; set; }

    public DataType? Type { get; set; }
}
