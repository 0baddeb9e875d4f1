namespace EVVIVIO.Master.BusinessLogic.Abstractions.Models;

/// <summary>
/// One input parameter of a robot project's entry point.
/// </summary>
public class ProjectParameterModel
{
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// The expression of the parameter's default value, as written in the project.
    /// </summary>
    public string? DefaultValueExpression { get; set; }

    public string? Description { get; set; }
}
