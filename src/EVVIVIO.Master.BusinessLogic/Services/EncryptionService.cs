/*
 * Exposes SecretCipher through IEncryptionService: checking key readability tells whether stored
 * credentials are current, and decryption runs synchronously inside a completed task.
 */
using EVVIVIO.Master.Common.Services.Abstractions;

namespace EVVIVIO.Master.BusinessLogic.Services;

public class EncryptionService : IEncryptionService
{
    private readonly SecretCipher _cipher;

    public EncryptionService(SecretCipher cipher)
    {
        _cipher = cipher;
    }

    public Task<bool> CredentialInfoIsUpToDate() => _cipher.IsKeyReadableAsync();

    public Task<string> DecryptValue(string value) => Task.FromResult(_cipher.Decrypt(value));
}
