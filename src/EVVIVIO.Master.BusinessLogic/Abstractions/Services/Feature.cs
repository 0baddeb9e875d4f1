namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

/// <summary>
/// Feature flags named through nameof.
/// </summary>
public enum Feature
{
    SysAdminController,
}
