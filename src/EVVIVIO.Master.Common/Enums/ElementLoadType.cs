namespace EVVIVIO.Master.Common.Enums;

/// <summary>
/// How an element screen is loaded.
/// </summary>
public enum ElementLoadType
{
    Wizard,
}
