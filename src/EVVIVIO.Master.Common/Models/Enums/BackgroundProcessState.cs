namespace EVVIVIO.Master.Common.Models.Enums;

/// <summary>
/// State of a background process.
/// </summary>
public enum BackgroundProcessState
{
    New,
}
