namespace EVVIVIO.Master.Common.Models.Enums;

/// <summary>
/// Outcome of starting a work item through the V1 API.
/// No caller names a member yet.
/// </summary>
public enum TaskStartStatus
{
}
