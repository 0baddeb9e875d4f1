using EVVIVIO.Master.Common.Models.Interfaces;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Models.Credentials;

/// <summary>
/// Outcome of changing the secret key: the stored secrets that could not be re-encrypted.
/// </summary>
public class ChangeCredentialInfoResult
{
    public bool IsSuccess { get; set; }

    public List<ISecretEntity> FailedSecrets { get; set; } = [];
}
