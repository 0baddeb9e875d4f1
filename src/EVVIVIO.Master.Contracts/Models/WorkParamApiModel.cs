namespace EVVIVIO.Master.Contracts.Models;

/// <summary>
/// A parameter of a work definition: a stored RPA parameter or a value of its own.
/// </summary>
public class WorkParamApiModel
{
    public long Id { get; set; }

    public string Name { get; set; } = null!;

    public string? ParameterValue { get; set; }

    public long? RpaParameterId { get; set; }
}
