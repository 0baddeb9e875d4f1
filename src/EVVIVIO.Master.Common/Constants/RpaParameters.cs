using DataType = EVVIVIO.Master.Common.Models.Enums.DataType;

namespace EVVIVIO.Master.Common.Constants;

/// <summary>
/// Constants of RPA parameters.
/// </summary>
public static class RpaParameters
{
    /// <summary>Parameter types whose values are secret and never returned by the plain API.</summary>
    public static readonly IReadOnlySet<DataType> SecretTypes = new HashSet<DataType> { DataType.Password, DataType.Credential };
}
