namespace EVVIVIO.Master.Common.Enums;

/// <summary>
/// Screen actions guarded by <c>AuthorizeUserAction</c>.
/// </summary>
public enum ActionType
{
    IndexProject_Master,
    ProjectAdd_Master,
    ProjectEdit_Master,
}
