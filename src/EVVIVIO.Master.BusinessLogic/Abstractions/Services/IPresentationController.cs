namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

/// <summary>
/// Marker of the controllers that show a list screen; it declares no members.
/// </summary>
public interface IPresentationController
{
}
