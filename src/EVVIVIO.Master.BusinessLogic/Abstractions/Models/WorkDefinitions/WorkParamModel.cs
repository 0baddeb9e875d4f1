using EVVIVIO.Master.BusinessLogic.Abstractions.Models.RpaParameters;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Models.WorkDefinitions;

/// <summary>
/// A parameter of a work definition: a stored RPA parameter or a value of its own.
/// </summary>
public class WorkParamModel
{
    public long Id { get; set; }

    public string Name { get; set; } = null!;

    public string? ParameterValue { get; set; }

    public long? RpaParameterId { get; set; }

    public RpaParameterModel? RpaParameter { get; set; }
}
