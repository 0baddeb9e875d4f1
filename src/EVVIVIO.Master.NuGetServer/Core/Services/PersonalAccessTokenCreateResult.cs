namespace EVVIVIO.Master.NuGetServer.Core.Services;

/// <summary>
/// Id of a new token and its plaintext value.
/// </summary>
public record PersonalAccessTokenCreateResult(long Id, string Value);
