using EVVIVIO.Master.Common.Models.Interfaces;

namespace EVVIVIO.Master.Common.Models.Entities;

public class WorkDefinitionParameter : IEntity
{
    public long Id { get; set; }
    public long WorkDefinitionId { get; set; }
    public WorkDefinition WorkDefinition { get; set; } = null!;
    public string Name { get; set; } = null!;
    public string? ParameterValue { get; set; }
    public long? RpaParameterId { get; set; }
    public RpaParameter? RpaParameter { get; set; }

    /// <summary>
    /// "data" for a parameter that takes an RPA parameter, "custom" for one with its own value.
    /// </summary>
    public string Type => RpaParameterId.HasValue ? "data" : "custom";

    /// <summary>
    /// The description of the RPA parameter taken, when it is loaded.
    /// </summary>
    public string? Description => RpaParameter?.Description;
}
