using EVVIVIO.Master.Common.Models.Enums;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Models.WorkParameters;

/// <summary>
/// A parameter handed to a work item, either typed in by a user or taken from an RPA parameter.
/// </summary>
public abstract class WorkItemParameter
{
    public long ParameterId { get; set; }
    public string ParameterName { get; set; }
    public string Value { get; set; }
    public DataType ParameterType { get; set; }
    public ParameterValueSourceType ValueSourceType { get; set; }
}
