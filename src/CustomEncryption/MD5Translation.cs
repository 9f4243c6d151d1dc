using System;
using System.Security.Cryptography;
using System.Text;

namespace CustomEncryption
{
    /// <summary>
    /// Signature of the WeChat QR pay address: lowercase hex MD5 of the address followed by
    /// "&key=" and the project's sign key. The game server stand-in links this file to sign the
    /// addresses it hands out.
    /// </summary>
    public static class MD5Translation
    {
        private const string SignKey = "Wc8Nq3Tz6Hv1Ks9B";

        /// <summary>
        /// True when sign is the signature of codeUrl (case ignored); false for a missing address or
        /// sign.
        /// </summary>
        public static bool EncodeWXCodeInterUrl(string codeUrl, string sign)
        {
            if (string.IsNullOrEmpty(codeUrl) || string.IsNullOrEmpty(sign))
            {
                return false;
            }
            return string.Equals(SignWXCodeInterUrl(codeUrl), sign, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The signature EncodeWXCodeInterUrl expects for codeUrl.
        /// </summary>
        public static string SignWXCodeInterUrl(string codeUrl)
        {
            byte[] hash = MD5.HashData(Encoding.UTF8.GetBytes(codeUrl + "&key=" + SignKey));
            return Convert.ToHexString(hash).ToLowerInvariant();
        }
    }
}
