/*
 * Computes, writes, reads and compares MD5 checksums of files. GetMd5Sum returns the hash as
 * uppercase hex pairs separated by hyphens. Each comparison therefore passes both sides through
 * NormaliseHash, so differences in dashes, spaces and letter case are ignored. A checksum file
 * sits beside its data file with ".md5" appended and holds the hash, a tab, and the file name.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.IO;


namespace Torrino.Shared.Utilities
{
    /// <summary>
    /// Standard function for generating MD5Sum checksums and validating files.
    /// </summary>
    public static class Md5Sum
    {
        public const string ExtensionMd5 = ".md5";

        public static string FormatMd5Sum(string md5)
        {
            // Some md5 Sums are provided in upper case, remove hyphens
            return md5.Replace("-", "").ToLower();
        }

        /// <summary>
        /// Get a file MD5 Sum
        /// </summary>
        /// <param name="fileName">Full path to file</param>
        /// <returns></returns>
        public static string GetMd5Sum(string fileName)
        {
            // The crypto provider and the file stream are both disposed on every exit path.
            using (var crypto = new MD5CryptoServiceProvider())
            {

                using (var fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                {
                    byte[] b = crypto.ComputeHash(fs);
                    var sb = new StringBuilder();

                    foreach (byte t in b)
                        sb.Append(t.ToString("x2"));

                    // BitConverter gives the hyphenated uppercase form such as "AB-CD-EF".
                    return BitConverter.ToString(b);
                }
            }
        }

        /// <summary>
        /// Hashes the file and compares it with the supplied hash, ignoring case and dashes.
        /// </summary>
        public static bool VerifyMd5File(string fileName, string hash)
        {
            string goodSum = GetMd5Sum(fileName);

            return NormaliseHash(goodSum) == NormaliseHash(hash);
        }


        public static bool VerifyMd5Hash(string fileName, string hash)
        {
            string goodSum = GetMd5Sum( fileName );

            return NormaliseHash(goodSum) == NormaliseHash(hash);
        }


        /// <summary>
        /// With normalise true the written hash is lowercase without dashes; otherwise the
        /// hyphenated uppercase form is written.
        /// </summary>
        public static void CreateMd5File(string fileName, bool normalise)
        {
            string sum = GetMd5Sum( fileName );

            if (normalise)
                sum = NormaliseHash(sum);

            FileStream fs = null;
            try
            {
                fs = new FileStream(fileName + ExtensionMd5, FileMode.Create);
                using (var sw = new StreamWriter(fs, Encoding.UTF8))
                {
                    // The writer now owns the stream, so the reference is cleared to keep the
                    // finally block from disposing it a second time. If the writer's constructor
                    // throws, fs is still set and the finally block closes it.
                    fs = null;

                    // Writes the hash, a tab and the bare file name, so the first tab-separated
                    // field is the hash.
                    sw.WriteLine(sum + "\t" + Path.GetFileName(fileName));   
                }
            }
            finally
            {
                fs?.Dispose();
            }        
        }

        /// <summary>
        /// Reads and returns the MD5 hash stored in the specified checksum file.
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns>The md5 checksum or empty string</returns>
        public static string GetMd5FromFile(string fileName)
        {
            // The lowercase check matches ".MD5" as well, so the suffix is never doubled.
            if (!fileName.ToLower().EndsWith(ExtensionMd5, StringComparison.Ordinal))
            {
                fileName += ExtensionMd5;
            }

            string result;

            FileStream fs = null;
            try
            {
                fs = new FileStream(fileName, FileMode.Open, FileAccess.Read);
                using (var sr = new StreamReader(fs))
                {
                    fs = null;
                  
                    // Everything before the first tab is the hash. A file without a tab returns
                    // its whole text, including any line break.
                    string[] items = sr.ReadToEnd().Split('\t');

                    result = items[0];
                }
            }
            finally
            {
                fs?.Dispose();
            }

            return result;
        }

        /// <summary>
        /// Compares the hash stored in the ".md5" file beside fileName with a fresh hash of
        /// fileName itself.
        /// </summary>
        public static bool VerifyMd5File(string fileName)
        {
            string goodSum = GetMd5FromFile( fileName );
            string sum = GetMd5Sum( fileName );

            return NormaliseHash(goodSum) == NormaliseHash(sum);
        }


        /// <summary>
        /// Both files are hashed in full, so equal results mean the contents are identical apart
        /// from an MD5 collision.
        /// </summary>
        public static bool VerifyMd5Files(string fileName1, string fileName2)
        {
            string fileSum1 = GetMd5Sum( fileName1 );
            string fileSum2 = GetMd5Sum( fileName2 );

            return NormaliseHash(fileSum1) == NormaliseHash(fileSum2);
        }
        
        /// <summary>
        /// Ignores any dashes in the string and converts to lowercase
        /// </summary>
        /// <param name="hash"></param>
        /// <returns></returns>
        public static string NormaliseHash(string hash)
        {
            string result = "";

            // Drops spaces and dashes and lowercases the rest one character at a time. A null hash
            // throws.
            foreach (char c in hash.ToCharArray())
                if (c != ' ' && c != '-') result += c.ToString().ToLower();
            
            return result;
        }
    }
}
