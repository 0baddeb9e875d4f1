/*
 * Encrypts and decrypts stored credentials with a symmetric key and IV, which are themselves kept
 * in the database in protected form. Key material is generated as a Rijndael key and IV,
 * base64-encoded, wrapped by an ASP.NET Core data protector and stored as a CredentialInfo row.
 * Every encrypt or decrypt call first unprotects and base64-decodes those two strings. Rotation
 * decrypts each secure data value, agent password and password-type setting with the current key
 * and re-encrypts it with a fresh one. It then overwrites the key row, and all methods share the
 * one context taken in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Master.Data;
using Master.Models;
using Master.Models.Enums;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace Master.Services;

public class CredentialManager
{
    private readonly IDataProtector _provider;
    private readonly RobotizationDbContextBase _db;
    private readonly ILogger<CredentialManager> _logger;

    public CredentialManager(
        IDataProtectionProvider provider,
        DbContextInstance dbInstance,
        ILogger<CredentialManager> logger
        )
    {
        // The purpose string scopes the protector, so SecretKey and Salt values can only be
        // unprotected by a protector created with this same purpose string from a provider sharing
        // the same key ring.
        _provider = provider.CreateProtector("Master.Services.CredentialManager");
        _db = dbInstance.GetRobotizationDbContext();
        _logger = logger;
    }

    /// <summary>
    /// The key and salt arrive in the protected form stored in CredentialInfo. Each is unprotected
    /// to base64 and decoded to bytes, and the ciphertext comes back as base64. Any failure is
    /// logged and rethrown unchanged.
    /// </summary>
    public string EncryptCredential(string credential, string encryptedKey, string encryptedSalt)
    {
        try
        {
            var Key = Convert.FromBase64String(UnprotectKeyInfo(encryptedKey));
            var IV = Convert.FromBase64String(UnprotectKeyInfo(encryptedSalt));
            var result = EncryptData(credential, Key, IV);
            return Convert.ToBase64String(result);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Attempt to encrypt credential has failed");
            throw;
        }
    }

    /// <summary>
    /// Needs the same protected key and salt pair that EncryptCredential used. With a different
    /// pair, unprotecting, base64 decoding or the padding check throws, and the exception is logged
    /// and rethrown.
    /// </summary>
    public string DecryptCredential(string encryptedCredential, string encryptedKey, string encryptedSalt)
    {
        try
        {
            var Key = Convert.FromBase64String(UnprotectKeyInfo(encryptedKey));
            var IV = Convert.FromBase64String(UnprotectKeyInfo(encryptedSalt));
            var encryptedData = Convert.FromBase64String(encryptedCredential);
            var result = DecryptData(encryptedData, Key, IV);
            return result;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Attempt to decrypt credential has failed");
            throw;
        }
    }

    static byte[] EncryptData(string data, byte[] Key, byte[] IV)
    {
        // Check arguments.
        if (data == null || data.Length <= 0)
        {
            // An empty string is rejected too, so an empty credential throws rather than
            // encrypting.
            throw new ArgumentNullException("plainText");
        }

        if (Key == null || Key.Length == 0)
        {
            throw new ArgumentNullException("Key");
        }

        if (IV == null || IV.Length == 0)
        {
            throw new ArgumentNullException("IV");
        }

        byte[] encrypted;
        // Create an Rijndael object
        // with the specified key and IV.
        using (var rijAlg = Rijndael.Create())
        {
            rijAlg.Key = Key;
            rijAlg.IV = IV;

            // Create an encryptor to perform the stream transform.
            var encryptor = rijAlg.CreateEncryptor(rijAlg.Key, rijAlg.IV);

            // Create the streams used for encryption.
            using (var msEncrypt = new MemoryStream())
            {
                using (var csEncrypt =
                       new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                {
                    // Disposing the writer flushes it and closes the CryptoStream, which writes
                    // the final padded block into the memory stream.
                    using (var swEncrypt = new StreamWriter(csEncrypt))
                    {
                        //Write all data to the stream.
                        swEncrypt.Write(data);
                    }

                    // This runs only after the writer block has closed. Reading the array earlier
                    // would miss the last padded block.
                    encrypted = msEncrypt.ToArray();
                }
            }
        }

        // Return the encrypted bytes from the memory stream.
        return encrypted;
    }

    /// <summary>
    /// Mirror of EncryptData. It reads the whole decrypted stream back as text, so the result is
    /// the string that was originally written.
    /// </summary>
    static string DecryptData(byte[] encryptedData, byte[] Key, byte[] IV)
    {
        // Check arguments.
        if (encryptedData == null || encryptedData.Length == 0)
        {
            throw new ArgumentNullException("cipherText");
        }

        if (Key == null || Key.Length == 0)
        {
            throw new ArgumentNullException("Key");
        }

        if (IV == null || IV.Length == 0)
        {
            throw new ArgumentNullException("IV");
        }


        // Declare the string used to hold
        // the decrypted text.
        string plaintext = null;

        // Create an Rijndael object
        // with the specified key and IV.
        using (var rijAlg = Rijndael.Create())
        {
            rijAlg.Key = Key;
            rijAlg.IV = IV;

            // Create a decryptor to perform the stream transform.
            var decryptor = rijAlg.CreateDecryptor(rijAlg.Key, rijAlg.IV);

            // Create the streams used for decryption.
            using (var msDecrypt = new MemoryStream(encryptedData))
            {
                using (var csDecrypt =
                       new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                {
                    using (var srDecrypt = new StreamReader(csDecrypt))
                    {
                        // Read the decrypted bytes from the decrypting stream
                        // and place them in a string.

                        plaintext = srDecrypt.ReadToEnd();
                    }
                }
            }
        }

        return plaintext;
    }

    public string ProtectKeyInfo(string keyInfo) => _provider.Protect(keyInfo);

    /// <summary>
    /// Unprotect throws if the payload was not produced under this purpose or has been altered.
    /// </summary>
    public string UnprotectKeyInfo(string keyInfo) => _provider.Unprotect(keyInfo);

    /// <summary>
    /// Adds a new key row. GetCredentialInfo and ChangeKeyInfo read only whichever row
    /// FirstOrDefaultAsync returns, so any further row is never used by this class.
    /// </summary>
    public void AddKeyInfo()
    {
        var credentialInfo = GenerateKeyInfo();
        _db.Add(credentialInfo);
        _db.SaveChanges();
    }

    public void DeleteAllKeys()
    {
        // Every key row is loaded and removed. Values encrypted under those keys can no longer be
        // decrypted by this class, since the key exists only in these rows.
        var keys = _db.CredentialInfos.ToList();
        _db.RemoveRange(keys);
        _db.SaveChanges();
    }

    /// <summary>
    /// The three re-encrypt steps only change tracked entities in memory, and nothing is written
    /// until the final SaveChangesAsync. If any single value fails to decrypt, the exception is
    /// rethrown before saving, so the stored ciphertexts and the old key stay as they were.
    /// </summary>
    public async Task ChangeKeyInfo()
    {
        try
        {
            var newKeyInfo = GenerateKeyInfo();
            var keyInfo = await _db.CredentialInfos.FirstOrDefaultAsync();
            // The old key must still be in the row while every value is re-encrypted, so it is
            // replaced only after all three steps.
            await ReEncryptData(keyInfo, newKeyInfo);
            await ReEncryptAgentsCredential(keyInfo, newKeyInfo);
            await ReEncryptSettingsCredential(keyInfo, newKeyInfo);
            // The existing row is updated in place rather than swapped for the new entity. The new
            // CredentialInfo is never added to the context.
            keyInfo.SecretKey = newKeyInfo.SecretKey;
            keyInfo.Salt = newKeyInfo.Salt;
            await _db.SaveChangesAsync();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Attempt to change key info has failed");
            throw;
        }
    }

    private async Task ReEncryptData(CredentialInfo? oldKeyInfo, CredentialInfo newKeyInfo)
    {
        // Only SecureData and AuthCredential rows are encrypted values. Rows of other types are
        // left untouched.
        var data = await _db.Data.Where(item => item.Type == DataType.SecureData || item.Type == DataType.AuthCredential)
            .ToListAsync();
        foreach (var item in data)
        {
            var decryptVal = DecryptCredential(item.Value, oldKeyInfo?.SecretKey, oldKeyInfo?.Salt);
            item.Value = EncryptCredential(decryptVal, newKeyInfo.SecretKey, newKeyInfo.Salt);
        }
    }

    private async Task ReEncryptAgentsCredential(CredentialInfo? oldKeyInfo, CredentialInfo newKeyInfo)
    {
        // Agents without a password are skipped, so a null password never reaches decryption.
        var agents = await _db.Agents.Where(item => item.Password != null).ToListAsync();
        foreach (var agent in agents)
        {
            var decryptVal = DecryptCredential(agent.Password, oldKeyInfo?.SecretKey, oldKeyInfo?.Salt);
            agent.Password = EncryptCredential(decryptVal, newKeyInfo.SecretKey, newKeyInfo.Salt);
        }
    }

    private async Task ReEncryptSettingsCredential(CredentialInfo? oldKeyInfo, CredentialInfo newKeyInfo)
    {
        // Only the types listed in GetEncryptedSettingTypes are re-encrypted. Settings of any
        // other type keep their value as stored.
        var settingTypesToEncrypt = GetEncryptedSettingTypes();
        var settings = await _db.Settings.Where(w => settingTypesToEncrypt.Contains(w.SettingType)).ToArrayAsync();
        foreach (var setting in settings)
        {
            var decryptVal = DecryptCredential(setting.Value, oldKeyInfo?.SecretKey, oldKeyInfo?.Salt);
            setting.Value = EncryptCredential(decryptVal, newKeyInfo.SecretKey, newKeyInfo.Salt);
        }
    }

    /// <summary>
    /// The raw key and IV leave this method only as protected base64 strings. The Rijndael instance
    /// holding the raw bytes is disposed once they are copied.
    /// </summary>
    private CredentialInfo GenerateKeyInfo()
    {
        var credential = new CredentialInfo();
        using (var rijndael = GenerateSecretKey())
        {
            var secretKeyBase64String = Convert.ToBase64String(rijndael.Key);
            var saltBase64String = Convert.ToBase64String(rijndael.IV);
            credential.SecretKey = ProtectKeyInfo(secretKeyBase64String);
            credential.Salt = ProtectKeyInfo(saltBase64String);
        }

        return credential;
    }

    /// <summary>
    /// The instance uses Rijndael's default key and block sizes, and disposing it is the caller's
    /// job.
    /// </summary>
    private Rijndael GenerateSecretKey()
    {
        var rijndael = Rijndael.Create();
        rijndael.GenerateKey();
        rijndael.GenerateIV();
        return rijndael;
    }

    public async Task<CredentialInfo> GetCredentialInfo()
    {
        // Returns null when no key row exists.
        var keyInfo = await _db.CredentialInfos.FirstOrDefaultAsync();
        return keyInfo;
    }
    /// <summary>
    /// A new list is built on each call. A setting type has to be listed here before
    /// ReEncryptSettingsCredential will rotate its value.
    /// </summary>
    public List<SettingType> GetEncryptedSettingTypes()
    {
        return new List<SettingType>()
        {
            SettingType.EmailPassword,
            SettingType.SmtpEmailPassword,
            SettingType.ImapEmailPassword
        };
    }
}
