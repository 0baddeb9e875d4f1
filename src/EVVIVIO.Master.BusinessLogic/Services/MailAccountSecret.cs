using EVVIVIO.Master.Common.Models.Interfaces;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// A mail account's password (its own or one of its servers') as a secret entity.
/// </summary>
internal sealed record MailAccountSecret(long Id, string SecretKey) : IMailAccountSecretWrapper;
