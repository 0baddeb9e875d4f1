namespace EVVIVIO.Master.Common.Services.Abstractions;

/// <summary>
/// Decrypts stored secrets.
/// </summary>
public interface IEncryptionService
{
    /// <summary>
    /// Whether the secret key the stored secrets were encrypted with is the current one.
    /// </summary>
    Task<bool> CredentialInfoIsUpToDate();

    Task<string> DecryptValue(string value);
}
