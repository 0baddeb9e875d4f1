using EVVIVIO.Master.Common.Models.Enums;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Models.RpaParameters;

/// <summary>
/// An RPA parameter to create, with the values it takes for single agents.
/// </summary>
public class RpaParameterModelCreate
{
    public string Key { get; set; } = null!;

    public string? Description { get; set; }

    public DataType Type { get; set; }

    /// <summary>
    /// The value as it is to be stored; for credentials, the serialized login and password.
    /// </summary>
    public string? Value { get; set; }

    public string? Login { get; set; }

    public string? Password { get; set; }

    public long? AccessGroupId { get; set; }

    public List<AgentRpaParameterModel> AgentParameterList { get; set; } = [];
}
