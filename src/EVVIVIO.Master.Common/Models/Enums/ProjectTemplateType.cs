namespace EVVIVIO.Master.Common.Models.Enums;

/// <summary>
/// Kind of a project template.
/// </summary>
public enum ProjectTemplateType
{
    Unknown,
}
