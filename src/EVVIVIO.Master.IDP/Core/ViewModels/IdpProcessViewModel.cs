namespace EVVIVIO.Master.IDP.Core.ViewModels;

/// <summary>
/// An IDP process as listed. No caller reads a member yet.
/// </summary>
public class IdpProcessViewModel
{
}
