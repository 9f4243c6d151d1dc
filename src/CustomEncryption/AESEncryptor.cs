using System;
using System.Security.Cryptography;
using System.Text;

namespace CustomEncryption
{
    /// <summary>
    /// Encryption of request fields: AES-128-CBC with PKCS7 padding over the UTF-8 text. The key and
    /// IV are the project's own ASCII constants; the game server stand-in links this file to read
    /// the fields with the same key.
    /// </summary>
    public static class AESEncryptor
    {
        private const string NetKey = "Qm4tR8wZ1pL6vX3c";
        private const string NetIV = "H2nB7kD9sF5jG0yT";

        // Used for the pauth handed to activity web pages.
        private const string YizheKey = "Yz5Pq8Lm2Wx7Rt4N";
        private const string YizheIV = "Ab3Cd6Ef9Gh1Ij4K";

        /// <summary>
        /// Encrypts a request field; the result is Base64.
        /// </summary>
        public static string AESEncrypt_net(string text)
        {
            return Convert.ToBase64String(Encrypt(text, NetKey, NetIV));
        }

        /// <summary>
        /// Reverse of AESEncrypt_net (used by the server side).
        /// </summary>
        public static string AESDecrypt_net(string base64)
        {
            using (Aes aes = Create(NetKey, NetIV))
            {
                byte[] data = Convert.FromBase64String(base64);
                return Encoding.UTF8.GetString(aes.DecryptCbc(data, aes.IV));
            }
        }

        /// <summary>
        /// Encrypts the pauth put into an activity page address; the result is lowercase hex, so it
        /// can stand in a URL query unescaped.
        /// </summary>
        public static string AESEncrypt_yizhe(string text)
        {
            return Convert.ToHexString(Encrypt(text, YizheKey, YizheIV)).ToLowerInvariant();
        }

        private static byte[] Encrypt(string text, string key, string iv)
        {
            using (Aes aes = Create(key, iv))
            {
                return aes.EncryptCbc(Encoding.UTF8.GetBytes(text ?? ""), aes.IV);
            }
        }

        private static Aes Create(string key, string iv)
        {
            Aes aes = Aes.Create();
            aes.Key = Encoding.ASCII.GetBytes(key);
            aes.IV = Encoding.ASCII.GetBytes(iv);
            return aes;
        }
    }
}
