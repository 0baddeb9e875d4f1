namespace EVVIVIO.Master.Common.Enums;

/// <summary>
/// Pages whose chosen stored filter is kept for the session.
/// </summary>
public enum GetPageName
{
    Project,
}
