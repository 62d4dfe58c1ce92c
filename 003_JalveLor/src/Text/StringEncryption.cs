using System;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Text;

namespace JalveLor.Text
{
    /// <summary>
    ///     Use this class to encrypt and decrypt string values.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class StringEncryption
    {
        /// <summary>
        ///     An array of bytes that represents a secret key. This array allows an implementation to control the encryption process.
        ///     The secret key should be big enough to ensure that your encrypted values cannot be guessed or counted.
        /// </summary>
        private static byte[] _secretKey;

        /// <summary>
        ///     Assign a secret key to use with the encryption process.
        /// </summary>
        public static void SetEncryptionKey(string secretKey)
        {
            if (string.IsNullOrWhiteSpace(secretKey))
                throw new ArgumentNullException($"{nameof(secretKey)}");

            // The key is used as extra entropy for DPAPI with CurrentUser scope. Data can
            // therefore only be decrypted by the same Windows user, with the same key string,
            // encoded as UTF-16.
            _secretKey = Encoding.Unicode.GetBytes(secretKey);
        }

        /// <summary>
        /// Encrypt a string value
        /// </summary>
        public static string Encrypt(string value)
        {
            if (_secretKey == null || _secretKey.Length == 0)
                throw new InvalidOperationException($"{nameof(SetEncryptionKey)} must be called before calling this method.");
            
            // A null, empty or whitespace-only value encrypts to an empty string, and that empty
            // string is not Base64 that Decrypt could round-trip.
            if (string.IsNullOrWhiteSpace(value))
                return "";

            var protectedBytes = ProtectedData.Protect(
                Encoding.Unicode.GetBytes(value), 
                _secretKey, 
                DataProtectionScope.CurrentUser);

            // Base64 lets the protected bytes be stored as text.
            return Convert.ToBase64String(protectedBytes);
        }

        /// <summary>
        /// Decrypt a string value
        /// </summary>
        public static string Decrypt(string encryptedData)
        {
            if (_secretKey == null || _secretKey.Length == 0)
                throw new InvalidOperationException($"{nameof(SetEncryptionKey)} must be called before calling this method.");
            // Bad Base64, the wrong key, a different user or a null input all produce an empty
            // string rather than an exception. Because of this, a failed decrypt cannot be told
            // apart from an empty value.
            try
            {
                var data = ProtectedData.Unprotect(
                    Convert.FromBase64String(encryptedData),
                    _secretKey,
                    DataProtectionScope.CurrentUser);

                return Encoding.Unicode.GetString(data);
            }
            catch
            {
                return string.Empty;
            }
        }
    }
}
