using System;
using System.Security.Cryptography;
using System.Text;

namespace Torrino.Shared.Encryption
{
    public static class Sha1
    {
        /// <summary>
        /// Base64 of the SHA-1 digest of the text, as the WebSocket handshake needs.
        /// </summary>
        public static string Hash(string value)
        {
            using (var sha1 = SHA1.Create())
            {
                return Convert.ToBase64String(sha1.ComputeHash(Encoding.UTF8.GetBytes(value)));
            }
        }
    }
}
