/*
 * Decrypts RSA-encrypted text with a fixed embedded key and PKCS#1 padding.
 */
using System;
using NETCore.Encrypt;
using System.Security.Cryptography;

namespace Master.Services
{
    public class SecurityService
    {
        private const string Key = "<RSA_PRIVATE_KEY_JSON>";
        public static string DecryptString(string value)
        {
            try
            {
                var decryptString = EncryptProvider.RSADecrypt(Key, value.Trim(), RSAEncryptionPadding.Pkcs1, false);
                return decryptString;
            }
            catch
            {
                // Any failure, including null input throwing at Trim, returns this text instead of
                // an exception.
                return "DECRYPTION ERROR!!! Try again.";
            }
        }
    }
}
