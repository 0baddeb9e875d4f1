namespace EVVIVIO.Master.Contracts.Models;

/// <summary>
/// The value an RPA parameter takes for one agent.
/// </summary>
public class AgentRpaParameterApiModel
{
    public long AgentId { get; set; }

    public long ParameterId { get; set; }

    public string? Value { get; set; }

    public string? Login { get; set; }

    public string? Password { get; set; }
}
