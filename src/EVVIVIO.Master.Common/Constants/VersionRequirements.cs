namespace EVVIVIO.Master.Common.Constants;

/// <summary>
/// Lowest agent versions that features need, as observers of the agents are told them.
/// </summary>
public static class VersionRequirements
{
    /// <summary>
    /// Agent diagnostics: the server asks any connected agent for them (no version gate), so every
    /// version qualifies.
    /// </summary>
    public static readonly Version Diagnostic = new(0, 0);
}
