using Microsoft.Extensions.Configuration;

namespace EVVIVIO.Master.Infrastructure;

/// <summary>
/// Feature flags read straight from the "FeatureManagement" configuration section, for code that
/// runs before the container exists or has no IFeatureManager at hand. The configuration is read on
/// every call, so a reloaded featureconfiguration.json takes effect.
/// </summary>
public static class MasterFeatureManager
{
    private const string Section = "FeatureManagement";
    private static IConfiguration _configuration;

    public static void InitializedFeatureManagement(IConfiguration configuration) => _configuration = configuration;

    public static bool IsAgentMonitoring() => IsEnabled("AgentMonitoring");

    public static bool IsWorkflowCustomActivity() => IsEnabled("WorkflowCustomActivity");

    public static bool EventSubscriptions() => IsEnabled("EventSubscriptions");

    public static bool RejectDuplicateAgentSession() => IsEnabled("RejectDuplicateAgentSession");

    public static bool SkipStoppingAgentOnStartFailed() => IsEnabled("SkipStoppingAgentOnStartFailed");

    public static bool UseNewMethodForCloningDataQueueItem() => IsEnabled("UseNewMethodForCloningDataQueueItem");

    /// <summary>
    /// Names of the flags switched on (a plain true value).
    /// </summary>
    public static List<string> ListEnabledFeatures() =>
        Configuration.GetSection(Section).GetChildren()
            .Where(flag => bool.TryParse(flag.Value, out var on) && on)
            .Select(flag => flag.Key)
            .ToList();

    private static bool IsEnabled(string name) => Configuration.GetValue<bool>($"{Section}:{name}");

    private static IConfiguration Configuration =>
        _configuration ?? throw new InvalidOperationException($"{nameof(InitializedFeatureManagement)} was not called.");
}
