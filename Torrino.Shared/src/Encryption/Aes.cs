/*
 * Hashes passwords to MD5 hex digests and encrypts text, files and whole folders with AES-256 in
 * CBC mode. EncryptText and DecryptText hash the password with SHA-256 and pass the digest on. The
 * file methods pass the ASCII bytes of Common.Security.File.Token() straight in. Both routes end
 * in Encrypt or Decrypt, which derive key and IV the same way, so data only comes back through the
 * matching route. EncryptFolder builds on EncryptFile and deletes each source after its encrypted
 * copy is written.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Torrino.Shared.Device;

namespace Torrino.Shared.Encryption
{
	public static class Aes
	{
		/// <summary>
		/// Returns the 32-character lowercase hex MD5 digest of the password's ASCII bytes, or an
		/// empty string for empty input. ASCII encoding turns every non-ASCII character into '?',
		/// so passwords that differ only in such characters hash alike.
		/// </summary>
		public static string HashPassword(string password)
		{
			//Check for empty string.
			if (password == "")
				return "";

			byte[] passBytes;
			using (var md5 = new MD5CryptoServiceProvider())
			{
				passBytes = Encoding.ASCII.GetBytes(password);
				passBytes = md5.ComputeHash(passBytes);
			}
			var hashPass = "";
			for (var i = 0; i < passBytes.Length; i++)
				hashPass += passBytes[i].ToString("x2").ToLower();
			return hashPass;
		}

		public static string EncryptText(string input, string password)
		{
			// Get the bytes of the string
			var bytesToBeEncrypted = Encoding.UTF8.GetBytes(input);
			var passwordBytes = Encoding.UTF8.GetBytes(password);

			// Hash the password with SHA256
			passwordBytes = SHA256.Create().ComputeHash(passwordBytes);

			var bytesEncrypted = Encrypt(bytesToBeEncrypted, passwordBytes);

			var result = Convert.ToBase64String(bytesEncrypted);

			return result;
		}

		public static string DecryptText(string input, string password)
		{
			// Get the bytes of the string
			var bytesToBeDecrypted = Convert.FromBase64String(input);
			var passwordBytes = Encoding.UTF8.GetBytes(password);

			passwordBytes = SHA256.Create().ComputeHash(passwordBytes);

			var bytesDecrypted = Decrypt(bytesToBeDecrypted, passwordBytes);

			var result = Encoding.UTF8.GetString(bytesDecrypted);

			return result;
		}

		public static void EncryptFile(string sourceFile, string destinationFile)
		{
			var input = File.ReadAllBytes(sourceFile);
			// The token bytes go in without the SHA-256 step that EncryptText applies, so file
			// ciphertext and text ciphertext use different keys for the same secret.
			var outstream = Encrypt(input, Encoding.ASCII.GetBytes(Common.Security.File.Token()));
			File.WriteAllBytes(destinationFile, outstream);
		}

		public static void DecryptFile(string sourceFile, string destinationFile)
		{
			var input = File.ReadAllBytes(sourceFile);
			var outstream = Decrypt(input, Encoding.ASCII.GetBytes(Common.Security.File.Token()));
			File.WriteAllBytes(destinationFile, outstream);
		}

		/// <summary>
		/// Key and IV both come from one PBKDF2 stream over passwordBytes, so nothing extra is
		/// stored with the ciphertext, and the same input and password always give the same bytes.
		/// With the default PKCS7 padding the output rounds up to whole 16-byte blocks: 5 bytes
		/// become 16, and 16 bytes become 32.
		/// </summary>
		public static byte[] Encrypt(byte[] bytesToBeEncrypted, byte[] passwordBytes)
		{
			byte[] encryptedBytes;

			var saltBytes = new byte[] {0, 0, 0, 0, 0, 0, 0, 0}; // placeholder salt

			using (var ms = new MemoryStream())
			{
				using (var AES = new RijndaelManaged())
				{
					AES.KeySize = 256;
					AES.BlockSize = 128;

					var key = new Rfc2898DeriveBytes(passwordBytes, saltBytes, 1000);
					// The key is read before the IV from the same stream. Decrypt must read them
					// in the same order and sizes (32 bytes, then 16), or nothing decrypts.
					AES.Key = key.GetBytes(AES.KeySize / 8);
					AES.IV = key.GetBytes(AES.BlockSize / 8);

					AES.Mode = CipherMode.CBC;

					using (var cs = new CryptoStream(ms, AES.CreateEncryptor(), CryptoStreamMode.Write))
					{
						cs.Write(bytesToBeEncrypted, 0, bytesToBeEncrypted.Length);
					}

					// Read only after the CryptoStream is disposed, because disposal writes the
					// final padded block; ToArray still works on the closed MemoryStream.
					encryptedBytes = ms.ToArray();
				}
            }

			return encryptedBytes;
		}

		/// <summary>
		/// Mirrors Encrypt step for step. A wrong key or damaged input usually shows up as a
		/// CryptographicException from the padding check when the CryptoStream is disposed, and
		/// nothing here catches it.
		/// </summary>
		public static byte[] Decrypt(byte[] bytesToBeDecrypted, byte[] passwordBytes)
		{
			byte[] decryptedBytes;

			var saltBytes = new byte[] {0, 0, 0, 0, 0, 0, 0, 0}; // placeholder salt

			using (var ms = new MemoryStream())
			{
				using (var AES = new RijndaelManaged())
				{
					AES.KeySize = 256;
					AES.BlockSize = 128;

					var key = new Rfc2898DeriveBytes(passwordBytes, saltBytes, 1000);
					AES.Key = key.GetBytes(AES.KeySize / 8);
					AES.IV = key.GetBytes(AES.BlockSize / 8);

					AES.Mode = CipherMode.CBC;

					using (var cs = new CryptoStream(ms, AES.CreateDecryptor(), CryptoStreamMode.Write))
					{
						cs.Write(bytesToBeDecrypted, 0, bytesToBeDecrypted.Length);
					}

					decryptedBytes = ms.ToArray();
				}
            }
			return decryptedBytes;
		}

		/// <summary>
		/// Only the top-level files of folder are handled. Each is written next to the original
		/// with extension appended, and then the original is deleted. The first exception ends the
		/// loop with a console message, so later files stay unencrypted. A file that already
		/// carries extension is encrypted again on a later call.
		/// </summary>
		public static void EncryptFolder(string folder, string extension)
		{
			try {
				var files = Directory.GetFiles(folder);
				foreach (var file in files) {
					EncryptFile(file, file + extension);
					FileSystem.DeleteFile(file);
				}
			} catch (Exception ex) {
				Console.WriteLine(ex.Message);
			}
		}
	}
}
