namespace EVVIVIO.Master.Contracts.Responses.V2.WorkItems;

/// <summary>
/// State of a work item as the API names it; mapped from WorkStatus by member name.
/// </summary>
public enum WorkStatusResponse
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
