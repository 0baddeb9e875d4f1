namespace EVVIVIO.Master.Common.Models.Enums;

/// <summary>
/// Kinds of background processes.
/// </summary>
public enum BackgroundAction
{
    Cleaner,
    LogDelete,
}
