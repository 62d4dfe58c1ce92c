/*
 * Encrypts values with RSA public keys taken from PEM certificate files and stores them as Base64
 * strings. The result goes into a dictionary the caller supplies or, without one, to the
 * IStatistics Output. LoadPublicKey must register a key under an id before any encryption; each id
 * holds one RSA key, and loading the same id again replaces it. CreateEncryptedKey builds on
 * EncryptState to wrap a symmetric key. It writes the RSA-encrypted key and three companion
 * entries under one property prefix, and returns the plain key with a new id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using JalveLor.Interfaces;

namespace JalveLor.Cpms
{
    public class StateEncryption
    {
        /// <summary>
        /// Maps a key id to its RSA public key. Encrypt and EncryptState default to the id "", so
        /// callers that pass no id need a key loaded under "".
        /// </summary>
        private readonly Dictionary<string, RSA> _certificates = new();

        public StateEncryption()
        {
        }

        public StateEncryption(IStatistics state)
        {
            Output = state;
        }

        public IStatistics Output { get; set; }

        public void LoadPublicKey(string path, string keyId)
        {
            var lines = File.ReadAllText(path);
            var publicKey = new StringBuilder();
            foreach (var row in lines.Split('\n'))
            {
                // The PEM armor lines are dropped; the remaining Base64 lines are rejoined, and
                // Convert.FromBase64String ignores their line breaks, including the carriage
                // returns of CRLF files.
                if (row.StartsWith("-----"))
                    continue;

                publicKey.AppendLine(row);
            }

            // The content must be a certificate; other data makes the X509Certificate2 constructor
            // throw.
            var cert = new X509Certificate2(Convert.FromBase64String(publicKey.ToString()));

            // GetRSAPublicKey returns null when the certificate's key is not RSA.
            var rsa = RSACertificateExtensions.GetRSAPublicKey(cert);
            if (_certificates.ContainsKey(keyId))
                _certificates[keyId] = rsa;
            else
                _certificates.Add(keyId, rsa);
        }

        /// <summary>
        /// The value is UTF-8 encoded and, with no target, goes to Output.
        /// </summary>
        public void Encrypt(string property, string value, string certificateId = "")
        {
            EncryptState(property, Encoding.UTF8.GetBytes(value), certificateId);
        }

        public void EncryptState(string property, byte[] value, string certificateId = "", IDictionary<string, string> target = null)
        {
            if (string.IsNullOrWhiteSpace(property))
                throw new ArgumentNullException("property must be at least one character long.");

            // The name must start with a word character and may go on with word characters or
            // colons, e.g. "battery:group" passes while ":x" and "a b" throw.
            if (!Regex.IsMatch(property, @"^\w[\w:]*$"))
                throw new InvalidCastException(property + " is not a valid property name. Allowed format(s): property, property:group, property:group:subsgroup");
            // Checked before the id lookup, so an empty key store always gives this message.
            if (_certificates.Count == 0)
                throw new NullReferenceException("No public key loaded,call LoadPublicKey first.");

            if (!_certificates.ContainsKey(certificateId))
                throw new NullReferenceException($"The key (certificate) {certificateId} has not been loaded,call {nameof(LoadPublicKey)} first.");

            var rsa = _certificates[certificateId];
            // PKCS#1 v1.5 padding limits the plaintext to the key length minus 11 bytes, e.g. 245
            // bytes for a 2048-bit key; longer input throws.
            var cipher = Encrypt(value, rsa);
           
            // The ciphertext is as long as the key modulus, e.g. 256 bytes, which is 344 Base64
            // characters, for a 2048-bit key.
            SetState(target, property, Convert.ToBase64String(cipher));
        }

        public KeyValuePair<string, byte[]> CreateEncryptedKey(string property, byte[] keyValue, string certificateId = "", IDictionary<string, string> target = null)
        {
            if (string.IsNullOrWhiteSpace(property))
                throw new ArgumentNullException(nameof(property));

            // An empty id is replaced by the first id the dictionary enumerates. With no keys
            // loaded, that id is null, and the count check in EncryptState throws first.
            if (string.IsNullOrWhiteSpace(certificateId))
                certificateId = _certificates.FirstOrDefault().Key;

            // A fresh GUID on each call; it is stored under ":id" and returned as the pair's key.
            var id = Guid.NewGuid().ToString();
            // The spec names the size of the key, e.g. "AES256" for a 32-byte key.
            var spec = "AES" + keyValue.Length * 8;
            // The encrypted key is written first, so if encryption throws, none of the companion
            // entries are written.
            EncryptState(property + ":encryptedsecret", keyValue, certificateId, target);
            SetState(target, property + ":id", id);
            SetState(target, property + ":spec", spec);
            // Records the id actually used, after the substitution above.
            SetState(target, property + ":publickeyid", certificateId);

            // Returns the unencrypted key bytes to the caller.
            return new KeyValuePair<string, byte[]>(id, keyValue);
        }

        /// <summary>
        /// The default keySize of 128 gives a 16-byte key and the spec "AES128".
        /// </summary>
        public KeyValuePair<string, byte[]> CreateEncryptedKey(string property, string certificateId = "", int keySize = 128,
            IDictionary<string, string> target = null)
        {
            return CreateEncryptedKey(property, GenerateKey(keySize), certificateId, target);
        }

        /// <summary>
        /// With BlockSize 128, RijndaelManaged acts as AES, which accepts key sizes of 128, 192 or
        /// 256; other sizes throw when KeySize is set.
        /// </summary>
        private static byte[] GenerateKey(int keySize)
        {
            var aesManaged = new RijndaelManaged
            {
                KeySize = keySize,
                BlockSize = 128,
                Mode = CipherMode.CBC,
                Padding = PaddingMode.PKCS7
            };

            aesManaged.GenerateIV();
            aesManaged.GenerateKey();
            // Only the key is returned; the IV and the mode and padding settings stay inside this
            // method.
            return aesManaged.Key;
        }


        /// <summary>
        /// A null target sends the value to Output. If Output is null too, the value is not stored
        /// anywhere.
        /// </summary>
        private void SetState(IDictionary<string, string> target, string property, string value)
        {
            if (target == null)
            {
                Output?.SetState( property, value);
                return;
            }

            if (target.ContainsKey(property))
                target[property] = value;
            else
                target.Add(property, value);
        }

        private byte[] Encrypt(byte[] value, RSA rsa)
        {
            return rsa.Encrypt(value, RSAEncryptionPadding.Pkcs1);
        }
    }
}
