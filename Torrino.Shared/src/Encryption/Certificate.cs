/*
 * Writes and reads an encrypted licence certificate that holds a machine key, a licence key and
 * three yyyyMMdd dates, padded with lines of random digits. Create builds the text and hands it to
 * FileEncryption, keyed by the machine key. Validate decrypts it with the same key, parses the
 * KEY=value lines into the static properties and checks them against the caller's values and
 * today's date. Both methods join folder and file name by plain concatenation, so path must end
 * with a directory separator.
 */
using System;
using System.IO;
using System.Text;
using Torrino.Shared.Device;
using Torrino.Shared.Logging;

namespace Torrino.Shared.Encryption
{
	public static class Certificate
	{
		/// <summary>
		/// Line prefixes shared by Create and Validate, each followed by its value on one line. No
		/// prefix starts another, so the parser's StartsWith checks can't confuse two fields.
		/// </summary>
		public const string TokenMachineKey = "MACHINEKEY=";
		public const string TokenDriveKey = "DRIVEKEY=";
		public const string TokenLicenseKey = "LICENCEKEY=";

		public const string TokenValidFrom = "VALIDFROMDATE=";
		public const string TokenValidTo = "VALIDTODATE=";
		public const string TokenDateNow = "TokenDateNow=";

		public const string TokenDataKey = "DATAKEY=";

		public const string FileCertificate = "DownloadPlayer.cert";
		public const string FileCertificatePartial = "DownloadPlayer.cert.part";


		/// <summary>
		/// Create an encrypted certificate file with licence key, and MAC address 
		/// </summary>
		/// <param name="licenceKey"></param>
		/// <param name="machineKey"></param>
		/// <param name="path"></param>
		/// <param name="validForDays"></param>
		public static void Create(string licenceKey, string machineKey, string path, int validForDays)
		{

			try {
				var contents = new StringBuilder();
				var generate = new Random();

				// Forty-two lines of DATAKEY= followed by 100 random digits go before the real
				// fields, and 42 more go after; Validate ignores these lines.
				for (var i = 0; i < 42; i++) {
					contents.Append(TokenDataKey);
					for (var k = 0; k < 100; k++) {
						contents.Append(Convert.ToString(generate.Next(0, 9)));
					}
					contents.AppendLine(string.Empty);
				}

				contents.AppendLine(TokenMachineKey + machineKey);
				contents.AppendLine(TokenLicenseKey + licenceKey);

				contents.AppendLine(TokenValidFrom + DateTime.Now.ToString("yyyyMMdd"));
				// Records the creation day; Validate rejects the certificate when the clock reads
				// earlier than this.
				contents.AppendLine(TokenDateNow + DateTime.Now.ToString("yyyyMMdd"));
				// The end day is today plus validForDays, and Validate accepts the end day itself,
				// so 0 gives a certificate valid through today only.
				contents.AppendLine(TokenValidTo + DateTime.Now.AddDays(validForDays).ToString("yyyyMMdd"));


				for (var i = 0; i < 42; i++) {
					contents.Append(TokenDataKey);
					for (var k = 0; k < 100; k++) {
						contents.Append(Convert.ToString(generate.Next(0, 9)));
					}
					contents.AppendLine(string.Empty);
				}

				var fileEncryption = new FileEncryption(machineKey);
				var encoding = new ASCIIEncoding();

				var certificatePath = Path.Combine(path + FileCertificate);
				var tempCertificatePath = Path.Combine(path + FileCertificatePartial);

				// The old certificate is removed before the new one is written, so it does not
				// survive a failed write.
				FileSystem.DeleteFile(certificatePath); //remove existing file

				fileEncryption.EncryptFile(encoding.GetBytes(contents.ToString()), tempCertificatePath, certificatePath, machineKey);
				FileSystem.DeleteFile(tempCertificatePath);

			} catch (Exception ex) {
				// Errors are only logged, so the caller gets no signal that creation failed.
				LogWriter.WriteLine("CreateCertificate() " + ex.Message, LogMode.Error, SourceThread.System);
			}
		}

		/// <summary>
		/// Set by Validate once decryption and parsing succeed, even when a later check fails. If
		/// decryption throws, they keep their earlier values, which start empty.
		/// </summary>
		public static string Licence { get; private set; } = "";
		public static string MacAddress { get; private set; } = "";
		public static string From { get; private set; } = "";
		public static string To { get; private set; } = "";
		public static string Now { get; private set; } = "";

		public enum CertificateCodes
		{
			Valid = 0,
			Missing = 1,
			InvalidMachineKey = 2,
			InvalidLicenceKey = 3,
			InvalidDateFrom = 4,
			InvalidDateTo = 5,
			InvalidDateNow = 6,
			InvalidDriveSerial = 7,
			InvalidException = 8
		};

		/// <summary>
		/// Validate certificate
		/// </summary>
		/// <param name="licenseKey"></param>
		/// <param name="machineKey"></param>
		/// <param name="certificatePath"></param>
		/// <returns></returns>
		public static CertificateCodes Validate(string licenseKey, string machineKey, string certificatePath)
		{
			// Checks run in a fixed order: file present, then licence and the three dates
			// non-empty, then licence key, then machine key. An empty machine key isn't tested
			// alone and fails as a mismatch. Last, today's yyyyMMdd as an integer is compared with
			// the from, to and creation days; fixed-width digits order the same as the days they
			// stand for. Any exception, such as a failed decryption or a non-numeric date, gives
			// InvalidException.
			try {
				var certificatePath2 = Path.Combine(certificatePath + FileCertificate);

				if (!File.Exists(certificatePath2))
					return CertificateCodes.Missing;

				var macAddress = "";
				var key = "";
				var fromDateKey = "";
				var toDateKey = "";
				var dateNowKey = "";

				var encodingascii = new ASCIIEncoding();
				var fileEncryption = new FileEncryption(machineKey);
				var asciiString = encodingascii.GetString(fileEncryption.DecryptFile(certificatePath2, machineKey));
				// Splitting on '\n' and stripping '\r' and blanks lets both line-ending styles
				// parse; when a prefix appears twice, the later line wins.
				var lines = asciiString.Split('\n');

				for (var i = 0; i < lines.GetUpperBound(0) + 1; i++) {
					var line = lines[i].Replace("\r", "").Trim();
					if (line.StartsWith(TokenMachineKey, StringComparison.Ordinal))
						macAddress = line.Substring(TokenMachineKey.Length);
					else if (line.StartsWith(TokenLicenseKey, StringComparison.Ordinal))
						key = line.Substring(TokenLicenseKey.Length);
					else if (line.StartsWith(TokenValidFrom, StringComparison.Ordinal))
						fromDateKey = line.Substring(TokenValidFrom.Length);
					else if (line.StartsWith(TokenValidTo, StringComparison.Ordinal))
						toDateKey = line.Substring(TokenValidTo.Length);
					else if (line.StartsWith(TokenDateNow, StringComparison.Ordinal))
						dateNowKey = line.Substring(TokenDateNow.Length);
				}
				MacAddress = macAddress;
				Licence = key;
				From = fromDateKey;
				To = toDateKey;
				Now = dateNowKey;

				if (key == "")
					return CertificateCodes.InvalidLicenceKey;
				if (fromDateKey == "")
					return CertificateCodes.InvalidDateFrom;
				if (toDateKey == "")
					return CertificateCodes.InvalidDateTo;
				if (dateNowKey == "")
					return CertificateCodes.InvalidDateNow;

				if (licenseKey != key)
					return CertificateCodes.InvalidLicenceKey;

				if (machineKey != macAddress)
					return CertificateCodes.InvalidMachineKey;

				if (Convert.ToInt32(DateTime.Now.ToString("yyyyMMdd")) < Convert.ToInt32(fromDateKey))
					return CertificateCodes.InvalidDateFrom;

				if (Convert.ToInt32(DateTime.Now.ToString("yyyyMMdd")) > Convert.ToInt32(toDateKey))
					return CertificateCodes.InvalidDateTo;

				if (Convert.ToInt32(DateTime.Now.ToString("yyyyMMdd")) < Convert.ToInt32(dateNowKey))
					return CertificateCodes.InvalidDateNow;

				return CertificateCodes.Valid;

			} catch {
				return CertificateCodes.InvalidException;
			}
		}
	}
}
