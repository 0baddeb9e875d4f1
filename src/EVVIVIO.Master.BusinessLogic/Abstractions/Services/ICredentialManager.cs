using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Credentials;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

/// <summary>
/// Encryption of stored secrets with the server's secret key.
/// </summary>
public interface ICredentialManager
{
    /// <summary>
    /// Whether the secret key the stored secrets were encrypted with is the current one.
    /// </summary>
    Task<bool> CredentialInfoIsUpToDate();

    string EncryptData(string data);

    /// <summary>
    /// Changes the secret key and re-encrypts the stored secrets with it.
    /// </summary>
    Task<ChangeCredentialInfoResult> ChangeCredentialInfo(bool generateNewKey);
}
