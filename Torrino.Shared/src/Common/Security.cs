using Torrino.Shared.Encryption;

namespace Torrino.Shared.Common
{
    /// <summary>
    /// Stores the interface encryption key
    /// </summary>
    public static class Security
    {

        /// <summary>
        /// Key for all encryption processes on interface level
        /// </summary>
        public static string Key = @"ENCRYPTION_KEY_PLACEHOLDER";

        /// <summary>
        /// The interface PIN is decrypted with Security.Key on every call and is not cached.
        /// </summary>
        public static class Interface
        {
            /// <summary>
            /// Decrypted Interface Password
            /// </summary>
            /// <returns>interface pin</returns>
            public static string Pin()
            {
                return Aes.DecryptText("iO1I62ERqtpTPSEy3oxcYg==", Security.Key);
            }
        }

        /// <summary>
        /// Extension and token used for the encrypted stub file.
        /// </summary>
        public static class File
        {
            /// <summary>
            /// File extension
            /// </summary>
            /// <returns></returns>
            public static string Extension()
            {
                return ".x";
            }

            /// <summary>
            /// Impersonator used to encrypt stub file
            /// </summary>
            /// <returns></returns>
            public static string Token()
            {
                return @"FILE_TOKEN_PLACEHOLDER";
            }
        }

        /// <summary>
        /// The remote token is decrypted with Security.Key, so changing the key breaks this stored
        /// value.
        /// </summary>
        public static class Remote
        {
            /// <summary>
            /// Token
            /// </summary>
            /// <returns></returns>
            public static string Token()
            {
                return Aes.DecryptText("VeOAKMCgDjCXFFDeUaZoHr1yZCC/2YV9BckoQnvo80HUlg698U8kxl3t+VTq+RoT", Security.Key);
            }
        }
    }
}
