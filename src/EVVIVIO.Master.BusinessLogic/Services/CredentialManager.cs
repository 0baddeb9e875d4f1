using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Credentials;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;

namespace EVVIVIO.Master.BusinessLogic.Services;

public class CredentialManager : ICredentialManager
{
    private readonly SecretCipher _cipher;

    public CredentialManager(SecretCipher cipher)
    {
        _cipher = cipher;
    }

    public Task<bool> CredentialInfoIsUpToDate() => throw new NotImplementedException();

    public string EncryptData(string data) => _cipher.Encrypt(data);

    public Task<ChangeCredentialInfoResult> ChangeCredentialInfo(bool generateNewKey) => throw new NotImplementedException();
}
