namespace EVVIVIO.Master.Common.Models.Enums;

/// <summary>
/// Where a parameter value comes from.
/// </summary>
public enum ParameterValueSourceType
{
    Static,
    UserInput,
    GotFromListByBusinessEntityId,
    GotFromListByIdProperty,
    GotFromListByQualifiedBusinessEntityId,
}
