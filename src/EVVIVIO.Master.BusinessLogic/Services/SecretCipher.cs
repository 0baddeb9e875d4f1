using System.Security.Cryptography;
using System.Text;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// AES-GCM encryption of stored secrets. The current key is kept in the settings row
/// <see cref="SettingType.SecretKey"/>, protected with ASP.NET Core Data Protection, and seeded on
/// first use with the key derived from the configuration key "EncryptionKey" (built from the
/// configuration alone, the derived key is the key). Cipher text is base64 of nonce, tag and
/// encrypted bytes.
/// </summary>
public class SecretCipher
{
    private readonly byte[] _seed;
    private readonly IMasterDatabaseFactory? _database;
    private readonly IDataProtector? _protector;
    private readonly SemaphoreSlim _gate = new(1, 1);
    private volatile byte[]? _key;

    public SecretCipher(IConfiguration configuration, IMasterDatabaseFactory? database = null, IDataProtectionProvider? protection = null)
    {
        var secret = configuration["EncryptionKey"];
        if (string.IsNullOrEmpty(secret))
        {
            throw new InvalidOperationException("Configuration key EncryptionKey is empty.");
        }
        _seed = SHA256.HashData(Encoding.UTF8.GetBytes(secret));
        _database = database;
        _protector = protection?.CreateProtector("EVVIVIO.Master.SecretKey");
        _key = database == null || protection == null ? _seed : null;
    }

    /// <summary>
    /// The stored key read afresh (seeded when none is stored) and cached; a <see cref="CryptographicException"/>
    /// when it cannot be unprotected.
    /// </summary>
    public async Task<byte[]> ReadKeyAsync()
    {
        if (_database == null || _protector == null)
        {
            return _seed;
        }

        await _gate.WaitAsync();
        try
        {
            var stored = await _database.QueryAsync<Setting, string?>(q => q
                .Where(s => s.SettingType == SettingType.SecretKey).Select(s => s.Value).FirstOrDefaultAsync());
            if (stored == null)
            {
                await _database.RunInTransactionAsync(async db =>
                {
                    await StageKeyAsync(db, _seed);
                    await db.CommitAsync();
                });
                return _key = _seed;
            }

            return _key = _protector.Unprotect(Convert.FromBase64String(stored));
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>
    /// Whether the stored key can be read (it cannot once the Data Protection keys that protect it are lost).
    /// </summary>
    public async Task<bool> IsKeyReadableAsync()
    {
        try
        {
            await ReadKeyAsync();
            return true;
        }
        catch (Exception e) when (e is CryptographicException or FormatException)
        {
            return false;
        }
    }

    /// <summary>
    /// Stages the key, protected, in the settings row of the transaction; call <see cref="Use"/>
    /// once it is committed.
    /// </summary>
    public async Task StageKeyAsync(IMasterUnitOfWork db, byte[] key)
    {
        var value = Convert.ToBase64String(_protector?.Protect(key) ?? throw new InvalidOperationException("The secret key has no store."));
        var setting = await db.FindAsync<Setting>(s => s.SettingType == SettingType.SecretKey);
        if (setting == null)
        {
            db.Insert(new Setting { SettingType = SettingType.SecretKey, Value = value });
        }
        else
        {
            setting.Value = value;
        }
    }

    public void Use(byte[] key) => _key = key;

    public static byte[] NewKey() => RandomNumberGenerator.GetBytes(32);

    public string Encrypt(string plain) => Encrypt(plain, Key);

    public string Decrypt(string cipher) => Decrypt(cipher, Key);

    /// <summary>
    /// Read once from the store (off the caller's synchronization context, as callers are synchronous).
    /// </summary>
    private byte[] Key => _key ?? Task.Run(ReadKeyAsync).GetAwaiter().GetResult();

    public static string Encrypt(string plain, byte[] key)
    {
        var data = Encoding.UTF8.GetBytes(plain);
        var result = new byte[AesGcm.NonceByteSizes.MaxSize + AesGcm.TagByteSizes.MaxSize + data.Length];
        var nonce = result.AsSpan(0, AesGcm.NonceByteSizes.MaxSize);
        RandomNumberGenerator.Fill(nonce);
        using var aes = new AesGcm(key, AesGcm.TagByteSizes.MaxSize);
        aes.Encrypt(nonce, data, result.AsSpan(nonce.Length + AesGcm.TagByteSizes.MaxSize), result.AsSpan(nonce.Length, AesGcm.TagByteSizes.MaxSize));
        return Convert.ToBase64String(result);
    }

    private static string Decrypt(string cipher, byte[] key)
    {
        var bytes = Convert.FromBase64String(cipher);
        var nonceSize = AesGcm.NonceByteSizes.MaxSize;
        var tagSize = AesGcm.TagByteSizes.MaxSize;
        if (bytes.Length < nonceSize + tagSize)
        {
            throw new CryptographicException("The cipher text is too short.");
        }
        var plain = new byte[bytes.Length - nonceSize - tagSize];
        using var aes = new AesGcm(key, tagSize);
        aes.Decrypt(bytes.AsSpan(0, nonceSize), bytes.AsSpan(nonceSize + tagSize), bytes.AsSpan(nonceSize, tagSize), plain);
        return Encoding.UTF8.GetString(plain);
    }
}
