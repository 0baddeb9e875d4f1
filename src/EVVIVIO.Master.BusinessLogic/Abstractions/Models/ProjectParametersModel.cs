namespace EVVIVIO.Master.BusinessLogic.Abstractions.Models;

/// <summary>
/// The input parameters a robot project's entry point declares.
/// </summary>
public class ProjectParametersModel
{
    public List<ProjectParameterModel>? Parameters { get; set; }
}
