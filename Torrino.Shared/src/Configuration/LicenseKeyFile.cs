/*
 * Finds the license key for a MAC address by scanning a comma-separated file in the application
 * folder, and holds the serial-port settings for an RS-232 link. The constructor fixes the file
 * path and fails at once when the file is missing. CheckLicenseKey rereads the file on every call
 * and matches rows through CompareMacAddress. Rs232Configuration is a plain settings holder whose
 * ToString gives a one-line summary.
 */
using System;
using System.IO;
using System.IO.Ports;

namespace Torrino.Shared.Configuration
{
    public class LicenseKeyFile
    {
        #region variables
        /// <summary>
        /// Full path to the key file, built once in the constructor from the given folder.
        /// </summary>
        private readonly string _sourceFile;
        private const string FileName = "LicenseKey.csv";
        private const string Delimeter = ",";
        private const int KeyColumn = 0;
        private const int MacColumn = 1;
        #endregion

        /// <summary>
        /// Throws ArgumentNullException for a null or empty folder and FileNotFoundException when
        /// the file is absent, so an instance exists only once the file has been found.
        /// </summary>
        public LicenseKeyFile(string appPath)
        {
            if (string.IsNullOrEmpty(appPath)) throw new ArgumentNullException();
            _sourceFile = Path.Combine(appPath, FileName);
            if (!File.Exists(_sourceFile)) throw new FileNotFoundException();
        }

        /// <summary>
        /// Match the client licenseKey with the given macAddress
        /// </summary>
        /// <param name="macAddress"></param>
        /// <returns></returns>
        public string CheckLicenseKey(string macAddress)
        {
            try
            {
                if (string.IsNullOrEmpty(macAddress)) return null;
                // The file is checked again because it can vanish after construction; a missing
                // file gives null rather than an exception.
                if (!File.Exists(_sourceFile)) return null;

                using (var sr = new StreamReader(_sourceFile))
                {
                    // Splitting on both \r and \n with empty entries removed handles CRLF and LF
                    // endings and skips blank lines.
                    var lines = sr.ReadToEnd().Split("\n\r".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                    foreach (var line in lines)
                    {
                        // Empty fields are dropped, so a row with an empty key, such as ",00:1A",
                        // yields one field and is skipped below.
                        var fields = line.Split(Delimeter.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                        if (fields.Length < 2) continue;
                        if (CompareMacAddress(fields[MacColumn], macAddress))
                        {
                            // The first matching row wins. Example: row "KEY1,00:1A:2B:3C:4D:5E"
                            // and input "00-1a-2b-3c-4d-5e" both normalise to "001a2b3c4d5e", so
                            // "KEY1" is returned.
                            return fields[KeyColumn].Trim();
                        }
                    }
                }
                return null;
            }
            catch { return null; }
        }

        /// <summary>
        /// Compare 2 given mac addresses
        /// Return true if they match
        /// </summary>
        /// <param name="mac1"></param>
        /// <param name="mac2"></param>
        /// <returns></returns>
        private bool CompareMacAddress(string mac1, string mac2)
        {
            // Both sides are lowercased and stripped of ':' and '-', so the colon, dash and plain
            // forms of the same address compare equal.
            mac1 = mac1.ToLower();
            mac1 = mac1.Replace(":", "");
            mac1 = mac1.Replace("-", "");

            mac2 = mac2.ToLower();
            mac2 = mac2.Replace(":", "");
            mac2 = mac2.Replace("-", "");

            if (mac1 == mac2) return true;
            return false;
        }
    }

    /// <summary>
    /// Plain serial-link settings: port parameters from System.IO.Ports, command and response
    /// strings, and two string lists, OnConnect and OnDisconnect.
    /// </summary>
    public class Rs232Configuration
    {
        public string Port { get; set; }
        public int BaudRate { get; set; }
        public int DataBits { get; set; }
        public Parity Parity { get; set; }
        public Handshake FlowControl { get; set; }
        public StopBits StopBits { get; set; }
        public CommandType CmdType { get; set; }
        public string CmdPowerOn { get; set; }
        public string CmdPowerOff { get; set; }
        public string CmdCecOn { get; set; }
        public string CmdCecOff { get; set; }
        public string CmdStatus { get; set; }
        public string CmdDelimiter { get; set; }
        public string RspTerminator { get; set; }
        public string RspStatus { get; set; }
        public string RspOk { get; set; }
        public string RspHeader { get; set; }
        public string CmdTerminator { get; set; }
        public int CmdMaxLength { get; set; }
        public System.Collections.Generic.List<string> OnConnect { get; set; }
        public System.Collections.Generic.List<string> OnDisconnect { get; set; }

        public override string ToString()
        {
            try
            {
                // Null strings add nothing and enums give their member names. The two lists give
                // their type name rather than their items, or nothing when null. RspOk, RspHeader
                // and CmdType are left out.
                return Port + " "
                + BaudRate.ToString() + " "
                + DataBits.ToString() + " "
                + Parity.ToString() + " "
                + FlowControl.ToString() + " "
                + StopBits.ToString() + " "
                + CmdPowerOn + " "
                + CmdPowerOff + " "
                + CmdCecOn + " "
                + CmdCecOff + " "
                + CmdStatus + " "
                + RspStatus + " "
                + RspTerminator + " "
                + CmdTerminator + " "
                + CmdMaxLength.ToString() + " "
                + OnConnect?.ToString() + " "
                + OnDisconnect?.ToString() + " "
                + CmdDelimiter;
            }
            catch (Exception ex)
            {
                return "Error: " + ex.Message;
            }
        }
    }
}
