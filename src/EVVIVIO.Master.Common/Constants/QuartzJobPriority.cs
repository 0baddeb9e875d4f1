namespace EVVIVIO.Master.Common.Constants;

/// <summary>
/// Quartz trigger priorities: the number is the trigger priority, higher fires first.
/// </summary>
public enum QuartzJobPriority
{
    NormalizedOnce = 1,
    Default = 5,
    Med = 6,
    High = 7,
    Top = 8,
    MasterServiceSystemPriority = 10,
}
