/*
 * Entity for an RPA parameter: a key, a typed value held as text, an optional access group, and
 * per-agent values in AgentParameter rows. The alias picks the model's DataType enum by name.
 */
using DataType = EVVIVIO.Master.Common.Models.Enums.DataType;
using EVVIVIO.Master.Common.Models.Interfaces;

namespace EVVIVIO.Master.Common.Models.Entities;

public class RpaParameter : IEntity, IRestrictedEntity, ISecretEntity
{
    public long Id { get; set; }
    public string Key { get; set; } = null!;
    public string? Description { get; set; }
    public DataType Type { get; set; }
    public string? Value { get; set; }
    public long? AccessGroupId { get; set; }
    public AccessGroup? AccessGroup { get; set; }
    public DateTime CreatedOn { get; set; }
    public DateTime? ModifiedOn { get; set; }
    public ICollection<AgentParameter> AgentParameter { get; set; } = new List<AgentParameter>();
    /// <summary>
    /// Key doubles as the secret key, and AgentParameter.SecretKey returns the same key when its
    /// parameter is loaded.
    /// </summary>
    public string SecretKey => Key;
}
