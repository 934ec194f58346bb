/*
 * Encrypts a string with an RSA public key supplied in XML form and returns the result as Base64
 * text.
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace Valvavel.Utils.Encryption
{
    public static class EncryptionManager
    {
        public static string Encrypt(string payload, string publicKey, EncryptionKeySizes keySize)
        {
            RSACryptoServiceProvider cryptoServiceProvider = new RSACryptoServiceProvider((int)keySize);
            cryptoServiceProvider.FromXmlString(publicKey);

            byte[] payloadBytes = Encoding.Unicode.GetBytes(payload);
            // Passing false selects PKCS#1 v1.5 padding; with a 2048-bit key the limit is 245
            // bytes, which is about 122 UTF-16 characters.
            byte[] encryptedKeyBytes = cryptoServiceProvider.Encrypt(payloadBytes, false);

            return Convert.ToBase64String(encryptedKeyBytes);
        }
    }

    public enum EncryptionKeySizes
    {
        Rsa1024 = 1024,
        Rsa2048 = 2048,
        Rsa4096 = 4096
    }
}
