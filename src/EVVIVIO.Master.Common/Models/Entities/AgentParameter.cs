/*
 * Entity for one agent's own value of an RPA parameter, tied to both by id.
 */
using EVVIVIO.Master.Common.Models.Interfaces;

namespace EVVIVIO.Master.Common.Models.Entities;

public class AgentParameter : ISecretEntity
{
    public long Id { get; set; }
    public long RpaParameterId { get; set; }
    public RpaParameter RpaParameter { get; set; } = null!;
    public long AgentId { get; set; }
    public Agent Agent { get; set; } = null!;
    public string? Value { get; set; }
    /// <summary>
    /// Uses the parameter's Key when RpaParameter is loaded, otherwise the parameter id as text,
    /// e.g. "42".
    /// </summary>
    public string SecretKey => RpaParameter?.Key ?? RpaParameterId.ToString();
}
