using EVVIVIO.Master.Common.Models.Enums;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Models.RpaParameters;

/// <summary>
/// A stored RPA parameter with its common value, as work definitions use it.
/// </summary>
public class RpaParameterModel
{
    public long Id { get; set; }

    public string Key { get; set; } = null!;

    public string? Description { get; set; }

    public DataType Type { get; set; }

    /// <summary>
    /// The value as it is stored; for credentials, the serialized login and password.
    /// </summary>
    public string? Value { get; set; }
}
