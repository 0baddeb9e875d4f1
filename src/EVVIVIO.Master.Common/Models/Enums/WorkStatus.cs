namespace EVVIVIO.Master.Common.Models.Enums;

/// <summary>
/// State of a work item.
/// </summary>
public enum WorkStatus
{
    None,
    New,
    InDeploy,
    InWork,
    Ok,
    Failed,
    ScriptError,
    Aborted,
    ExecutionTimeout,
    ErrorLicenseNotVacant,
}
