namespace EVVIVIO.Master.BusinessLogic.Abstractions.Models.CompetitiveLicenses;

/// <summary>
/// Asks to release every robot licence held by the given user's agent.
/// </summary>
public sealed record UnlockLicensesRequest(string UserName);
