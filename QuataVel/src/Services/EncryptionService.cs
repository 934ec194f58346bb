/*
 * Creates a 2048-bit RSA key pair and keeps it in two files under the application's config folder.
 * The public half encrypts strings and the private half decrypts them. The private key XML is
 * wrapped with Windows DPAPI for the local machine and written as Base64, while the public key XML
 * is written as plain text. GenerateKeys must have run, with the config folder present, before
 * Encrypt or Decrypt can find a key.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace QuataVel.Services
{
    public static class EncryptionService
    {
        private static readonly string _privateKeyFilePath = $"{AppDomain.CurrentDomain.BaseDirectory}/config/priv.dat";
        private static readonly string _publicKeyFilePath = $"{AppDomain.CurrentDomain.BaseDirectory}/config/pub.dat";

        /// <summary>
        /// True only when both files exist and the private key can be unprotected on this machine;
        /// a private key file copied from another machine reads as null here.
        /// </summary>
        public static bool AreKeysAlreadyGenerated =>
            !string.IsNullOrEmpty(GetUnprotectedData(_privateKeyFilePath)) && !string.IsNullOrEmpty(GetData(_publicKeyFilePath));

        public static string RsaEncryptionPublicKey => GetData(_publicKeyFilePath);

        /// <summary>
        /// Overwrites any existing pair, after which data encrypted with the old public key can no
        /// longer be decrypted.
        /// </summary>
        public static void GenerateKeys()
        {
            using (var rsa = CreateRsa())
            {
                StoreKeysInFiles(rsa.ToXmlString(true), rsa.ToXmlString(false));
            }
        }

        public static string Encrypt(string payload)
        {
            if (payload == null)
            {
                throw new ArgumentNullException(nameof(payload));
            }

            var key = GetData(_publicKeyFilePath);

            if (string.IsNullOrEmpty(key))
            {
                throw new CryptographicException($"No encryption public key at \"{_publicKeyFilePath}\".");
            }

            using (var rsa = CreateRsa())
            {
                rsa.FromXmlString(key);
                // UTF-16 takes two bytes per character, and PKCS#1 v1.5 padding on a 2048-bit key
                // allows at most 245 bytes, so a payload over 122 characters makes rsa.Encrypt
                // throw.
                var dataToEncrypt = Encoding.Unicode.GetBytes(payload);
                // false selects PKCS#1 v1.5 padding rather than OAEP; Decrypt makes the same
                // choice.
                var encryptedByteArray = rsa.Encrypt(dataToEncrypt, false);
                return Convert.ToBase64String(encryptedByteArray);
            }
        }

        public static string Decrypt(string encryptedPayload)
        {
            // Unlike Encrypt, this also rejects an empty string.
            if (String.IsNullOrEmpty(encryptedPayload))
                throw new ArgumentNullException(nameof(encryptedPayload));

            var key = GetUnprotectedData(_privateKeyFilePath);

            if (string.IsNullOrEmpty(key))
            {
                throw new CryptographicException(
                    $"No usable encryption private key at \"{_privateKeyFilePath}\". Re-run the Valvavel Sync Wizard to authorize this machine again.");
            }

            using (var rsa = CreateRsa())
            {
                rsa.FromXmlString(key);

                var decryptedByte = rsa.Decrypt(Convert.FromBase64String(encryptedPayload), false);
                return Encoding.Unicode.GetString(decryptedByte);
            }
        }

        private static RSACryptoServiceProvider CreateRsa()
        {
            // PersistKeyInCsp false keeps the generated or imported key out of the machine's key
            // container, so the files are its only store.
            return new RSACryptoServiceProvider((int) EncryptionKeySizes.Rsa2048) {PersistKeyInCsp = false};
        }

        private static void StoreKeysInFiles(string privateKey, string publicKey)
        {
            ProtectAndStoreData(privateKey, _privateKeyFilePath);
            StoreData(publicKey, _publicKeyFilePath);
        }

        /// <summary>
        /// Returns null for a missing file, bad Base64, or data that DPAPI cannot unprotect, so
        /// callers see every such failure as no key.
        /// </summary>
        private static string GetUnprotectedData(string filePath)
        {
            if (!File.Exists(filePath))
            {
                return null;
            }

            try
            {
                var data = Convert.FromBase64String(File.ReadAllText(filePath));

                var unprotectedData = ProtectedData.Unprotect(data, null, DataProtectionScope.LocalMachine);
                return Encoding.UTF8.GetString(unprotectedData);
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static void ProtectAndStoreData(string data, string filePath)
        {
            try
            {
                var protectedData = ProtectedData.Protect(Encoding.UTF8.GetBytes(data), null,
                    DataProtectionScope.LocalMachine);
                var protectedDataString = Convert.ToBase64String(protectedData);

                // File.WriteAllText does not create folders. A missing config folder throws
                // DirectoryNotFoundException, which passes through because only
                // PlatformNotSupportedException is rewrapped.
                File.WriteAllText(filePath, protectedDataString);
            }
            catch (PlatformNotSupportedException e)
            {
                throw new PlatformNotSupportedException("Failed to store key", e);
            }
        }

        private static void StoreData(string data, string filePath)
        {
            try
            {
                File.WriteAllText(filePath, data);
            }
            catch (PlatformNotSupportedException e)
            {
                throw new PlatformNotSupportedException("Failed to store key", e);
            }
        }

        private static string GetData(string filePath)
        {
            if (!File.Exists(filePath))
            {
                return null;
            }

            try
            {
                return File.ReadAllText(filePath);
            }
            catch (Exception)
            {
                return null;
            }
        }

        private enum EncryptionKeySizes
        {
            Rsa1024 = 1024,
            Rsa2048 = 2048,
            Rsa4096 = 4096
        }
    }
}
