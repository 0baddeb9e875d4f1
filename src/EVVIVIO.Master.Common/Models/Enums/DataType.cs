namespace EVVIVIO.Master.Common.Models.Enums;

/// <summary>
/// Type of an RPA parameter or work parameter value. Stored by number.
/// </summary>
public enum DataType
{
    String = 0,
    Integer = 1,
    Boolean = 2,
    Password = 3,
    Credential = 4,
}
