/*
 * Encrypts and decrypts strings with DES, using the ASCII bytes of password as both key and IV and
 * carrying the ciphertext as Base64. Both methods return an empty string for empty input and also
 * on any logged failure, so an empty result doesn't tell the two apart.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Torrino.Shared.Logging;

namespace Torrino.Shared.Encryption
{
	public static class Des
	{
		public static string EncryptText(string originalString, string password)
		{
			// This runs outside the try, so a null password throws to the caller. A password that
			// isn't exactly 8 ASCII bytes makes CreateEncryptor fail, and that failure is caught.
			var aes = Encoding.ASCII.GetBytes(password);
			try {
				if (string.IsNullOrEmpty(originalString)) {
					return "";
				}

				var des = new DESCryptoServiceProvider();
				var memoryStream = new MemoryStream();
				var cryptoStream = new CryptoStream(memoryStream, des.CreateEncryptor(aes, aes), CryptoStreamMode.Write);
				var writer = new StreamWriter(cryptoStream);
				writer.Write(originalString);
				writer.Flush();
				// The writer must be flushed into the CryptoStream before FlushFinalBlock pads and
				// writes the last block, or the tail of the text would be lost.
				cryptoStream.FlushFinalBlock();
				writer.Flush();
				// GetBuffer can be longer than the data written, so only Length bytes are encoded.
				return Convert.ToBase64String(memoryStream.GetBuffer(), 0, (int)memoryStream.Length);

			} catch (Exception ex) {
				LogWriter.WriteLine("EncryptText() " + ex.Message, LogMode.Error, SourceThread.System);
				return "";
			}
		}

		public static string DecryptText(string encryptString, string password)
		{
			var aes = Encoding.ASCII.GetBytes(password);
			try {
				if (string.IsNullOrEmpty(encryptString)) {
					return "";
				}
				var des = new DESCryptoServiceProvider();
				var memoryStream = new MemoryStream(Convert.FromBase64String(encryptString));
				var cryptoStream = new CryptoStream(memoryStream, des.CreateDecryptor(aes, aes), CryptoStreamMode.Read);
				var reader = new StreamReader(cryptoStream);
				return reader.ReadToEnd();
			} catch (Exception ex) {
				LogWriter.WriteLine("DecryptText() " + ex.Message, LogMode.Error, SourceThread.System);
				return "";
			}
		}
	}
}
