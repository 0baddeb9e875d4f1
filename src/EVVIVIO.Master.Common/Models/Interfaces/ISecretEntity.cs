namespace EVVIVIO.Master.Common.Models.Interfaces;

/// <summary>
/// A record that holds a value encrypted with the secret key.
/// </summary>
public interface ISecretEntity
{
    long Id { get; }

    string SecretKey { get; }
}
