namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

/// <summary>
/// Marker of the work definition API; it declares no members.
/// </summary>
public interface IMasterTaskService
{
}
