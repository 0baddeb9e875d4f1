namespace EVVIVIO.Master.Common.Models.Enums;

/// <summary>
/// Outcome of starting a work item; each member's description is shown to the user.
/// No caller names a member yet.
/// </summary>
public enum WorkItemStartStatus
{
}
