namespace EVVIVIO.Master.Common.Models.Interfaces;

/// <summary>
/// A mail account's secret (its password or client secret) as a secret entity: Id is the mail
/// account's id.
/// </summary>
public interface IMailAccountSecretWrapper : ISecretEntity;
