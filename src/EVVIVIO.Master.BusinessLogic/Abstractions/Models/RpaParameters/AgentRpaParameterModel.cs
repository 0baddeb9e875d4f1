namespace EVVIVIO.Master.BusinessLogic.Abstractions.Models.RpaParameters;

/// <summary>
/// The value an RPA parameter takes for one agent instead of its common value.
/// </summary>
public class AgentRpaParameterModel
{
    public long AgentId { get; set; }

    public long ParameterId { get; set; }

    /// <summary>
    /// The value as it is stored; for credentials, the serialized login and password.
    /// </summary>
    public string? Value { get; set; }

    public string? AuthLogin { get; set; }

    public string? AuthPassword { get; set; }
}
