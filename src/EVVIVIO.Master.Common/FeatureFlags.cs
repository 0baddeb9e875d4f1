namespace EVVIVIO.Master.Common;

/// <summary>
/// Names of feature flags.
/// </summary>
public static class FeatureFlags
{
    public const string ProjectHashSum = "ProjectHashSum";
}
