namespace EVVIVIO.Master.Common.Enums;

/// <summary>
/// State of an IDP process.
/// No caller names a member yet.
/// </summary>
public enum IdpProcessStatus
{
}
