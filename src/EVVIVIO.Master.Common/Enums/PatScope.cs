namespace EVVIVIO.Master.Common.Enums;

/// <summary>
/// Scopes of a personal access token.
/// </summary>
public enum PatScope
{
    Mcp,
    Nuget,
}
