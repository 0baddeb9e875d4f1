namespace EVVIVIO.Master.Contracts.Responses.V2.Works;

/// <summary>
/// A parameter of a work definition: a stored RPA parameter or a value of its own.
/// </summary>
public class WorkParamModel
{
    public long Id { get; set; }

    public string Name { get; set; } = null!;

    public string? ParameterValue { get; set; }

    public long? RpaParameterId { get; set; }

    public WorkRpaParameterModel? RpaParameter { get; set; }
}
