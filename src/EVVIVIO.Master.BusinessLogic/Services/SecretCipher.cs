using System.Security.Cryptography;
using System.Text;
using Microsoft.Extensions.Configuration;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// AES-GCM encryption of stored secrets with the key derived from the configuration key
/// "EncryptionKey". Cipher text is base64 of nonce, tag and encrypted bytes.
/// </summary>
public class SecretCipher
{
    private readonly byte[] _key;

    public SecretCipher(IConfiguration configuration)
    {
        var secret = configuration["EncryptionKey"];
        if (string.IsNullOrEmpty(secret))
        {
            throw new InvalidOperationException("Configuration key EncryptionKey is empty.");
        }
        _key = SHA256.HashData(Encoding.UTF8.GetBytes(secret));
    }

    public string Encrypt(string plain)
    {
        var data = Encoding.UTF8.GetBytes(plain);
        var result = new byte[AesGcm.NonceByteSizes.MaxSize + AesGcm.TagByteSizes.MaxSize + data.Length];
        var nonce = result.AsSpan(0, AesGcm.NonceByteSizes.MaxSize);
        RandomNumberGenerator.Fill(nonce);
        using var aes = new AesGcm(_key, AesGcm.TagByteSizes.MaxSize);
        aes.Encrypt(nonce, data, result.AsSpan(nonce.Length + AesGcm.TagByteSizes.MaxSize), result.AsSpan(nonce.Length, AesGcm.TagByteSizes.MaxSize));
        return Convert.ToBase64String(result);
    }

    public string Decrypt(string cipher)
    {
        var bytes = Convert.FromBase64String(cipher);
        var nonceSize = AesGcm.NonceByteSizes.MaxSize;
        var tagSize = AesGcm.TagByteSizes.MaxSize;
        var plain = new byte[bytes.Length - nonceSize - tagSize];
        using var aes = new AesGcm(_key, tagSize);
        aes.Decrypt(bytes.AsSpan(0, nonceSize), bytes.AsSpan(nonceSize + tagSize), bytes.AsSpan(nonceSize, tagSize), plain);
        return Encoding.UTF8.GetString(plain);
    }
}
