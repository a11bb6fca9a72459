using System.IO;
using System.Text;

namespace Torrino.Shared.Encryption
{
    /// <summary>
    /// Keyed file encryption (AES, see Aes.Encrypt) for the licence certificate and the disk
    /// update instructions.
    /// </summary>
    public class FileEncryption
    {
        private readonly string _key;

        public FileEncryption(string key)
        {
            _key = key;
        }

        /// <summary>
        /// Writes the encrypted contents to tempPath first and then moves it to destinationPath,
        /// so a reader never sees a half written file.
        /// </summary>
        public void EncryptFile(byte[] contents, string tempPath, string destinationPath, string key)
        {
            File.WriteAllBytes(tempPath, Aes.Encrypt(contents, Encoding.ASCII.GetBytes(key ?? _key)));
            if (File.Exists(destinationPath)) File.Delete(destinationPath);
            File.Move(tempPath, destinationPath);
        }

        public byte[] DecryptFile(string path, string key)
        {
            return Aes.Decrypt(File.ReadAllBytes(path), Encoding.ASCII.GetBytes(key ?? _key));
        }
    }
}
