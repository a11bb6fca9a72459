/*
 * Keeps an in-memory list of key/value settings loaded from a text file of "key = value" lines,
 * and writes them back under one bracketed section header. Read fills the list, Get and Set look
 * up and change entries, and Write saves the list through ToString, which sorts the list in place
 * by key. The SaveRequired flag is set by Add and by a changing Set and is cleared only by Read;
 * Write uses it to skip an existing file when nothing changed. Each public method catches and logs
 * its own exceptions instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Torrino.Shared.Logging;
using Torrino.Shared.Utilities;

namespace Torrino.Shared.Configuration
{
    /// <summary>
    /// One setting; ToString writes an entry whose Key is ";" as comment text rather than as "key =
    /// value".
    /// </summary>
    public class KeyValuePair
    {
        public string Key { get; set; } = "";
        public string Value { get; set; } = "";
    }

    public class ConfigFile : IConfiguration
    {
        /// <summary>
        /// Holds the header with its brackets. Read skips every bracketed line whatever its name,
        /// so keys from all sections of a file merge into one list.
        /// </summary>
        private readonly string _section;
        /// <summary>
        /// Written as the line ending, and also split into its two characters to break lines in
        /// Read, so files with CRLF or with bare LF both parse.
        /// </summary>
        private const string LineFeed = "\r\n";
        private readonly char[] _invalidChars = { '\t', '\n', '\r', ' ' };
        /// <summary>
        /// True after Add or after a Set that changes a value; while it is false, Write leaves an
        /// existing file alone.
        /// </summary>
        private bool SaveRequired;
        private List<KeyValuePair> _settings = new List<KeyValuePair>();

        /// <summary>
        /// Read logs its own failures, so a bad or missing file leaves an empty list and
        /// construction still succeeds.
        /// </summary>
        public ConfigFile(string file, string section)
        {
            try
            {
                _section = "[" + section + "]";
                Read(file);
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine("ConfigFile " + file + " " + ex.Message, LogMode.Error, SourceThread.System);
            }
        }

        public void Read(string file)
        {
            try
            {
                // A missing file leaves the current list untouched.
                if (!File.Exists(file)) return;

                var info = new FileInfo(file);
                // A zero-length file is deleted. Write does not skip a missing file, so it creates
                // the file again later.
                if (info.Length.Equals(0)) 
                {
                    File.Delete(file);
                    return;
                }

                _settings = new List<KeyValuePair>();
                string[] lines;
                using (var reader = new StreamReader(file))
                {
                    // Splitting on CR and LF separately with RemoveEmptyEntries drops blank lines,
                    // so "a=1\r\n\r\nb=2" yields just two lines.
                    lines = reader.ReadToEnd().Split(LineFeed.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                }

                foreach (var line in lines)
                {
                    var newLine = line.Trim(_invalidChars);
                    if (newLine.Trim().Length == 0) continue;
                    // Section headers and ";" lines are dropped, so comments added through Comment
                    // are not read back.
                    if (newLine.StartsWith("[")) continue;
                    if (newLine.Trim().StartsWith(";")) continue;
                    // Lines without "=" are ignored. This Add overload does not touch
                    // SaveRequired, and Read resets it below.
                    if (newLine.Contains("=")) Add(newLine);
                }
                SaveRequired = false;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine("ConfigFile.Read " + file + " " + ex.Message, LogMode.Error, SourceThread.System);
            }
        }

        /// <summary>
        /// Does not set SaveRequired, so adding only a comment does not make Write rewrite an
        /// existing file.
        /// </summary>
        public void Comment(string message)
        {
            _settings.Add(new KeyValuePair { Key = ";", Value = message });
        }

        /// <summary>
        /// Appends without checking for an existing key; Get then sees only the first entry, but
        /// ToString writes every one.
        /// </summary>
        public void Add(string key, string value)
        {
            try
            {
                _settings.Add(new KeyValuePair { Key = key, Value = value });
                SaveRequired = true;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine("ConfigFile.Add " + key + " " + ex.Message, LogMode.Error, SourceThread.System);
            }
        }

        private void Add(string line)
        {
            try
            {
                // Splits into at most two parts at the first "=", so "URL = a=b" gives key "URL"
                // and value "a=b".
                var newLine = line.Split("=".ToCharArray(), 2, StringSplitOptions.None);
                // An upper bound of 1 means exactly two parts; a line containing "=" always splits
                // in two.
                if (newLine.GetUpperBound(0) != 1) return;

                _settings.Add(new KeyValuePair { Key = newLine[0].Trim(), Value = newLine[1].Trim() });
                LogWriter.WriteLine("ConfigFile.Add " + newLine[0].Trim() + " " + newLine[1].Trim(), LogMode.Debug, SourceThread.System);
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine("ConfigFile.Add " + line + " " + ex.Message, LogMode.Error, SourceThread.System);
            }
        }

        public void Write(string file)
        {
            try
            { 
                if (File.Exists(file))
                {
                    // A missing file is written even when SaveRequired is false.
                    if (!SaveRequired) return; // Nothing to be written.
                }
                
                // The tick count is appended to the target name to make a temporary file in the
                // same folder.
                var tempFile = DateTime.Now.Ticks.ToString();
                var fileContent = ToString();

                using (var writer = new StreamWriter(file + tempFile)) writer.Write(fileContent);

                string oldHash = null, newHash = null;
                
                if (File.Exists(file)) oldHash = Md5Sum.GetMd5Sum(file);
                if (File.Exists(file + tempFile)) newHash = Md5Sum.GetMd5Sum(file + tempFile);
                // If the new content hashes the same as the existing file, the temporary copy is
                // deleted and the original is left untouched.
                if (oldHash != null & newHash != null)
                {
                    if (oldHash.Equals(newHash))
                    {
                        File.Delete(file + tempFile);
                        return;
                    }
                }

                // File.Move throws when the target exists, so the original is deleted first.
                if (File.Exists(file)) File.Delete(file);
                File.Move(file + tempFile, file); 
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine("ConfigFile.Write " + file + " " + ex.Message, LogMode.Error, SourceThread.System);
            }
        }

        public object Get(string key, object backup)
        {
            try
            {
                // A linear search with exact, case-sensitive matching. The first match wins, and
                // its stored string is returned whatever type backup has.
                foreach (var keyValuePair in _settings)
                {
                    if (keyValuePair.Key.Equals(key)) return keyValuePair.Value;
                }
                return backup;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine("ConfigFile.Get " + key + " " + ex.Message, LogMode.Error, SourceThread.System);
                return backup;
            }
        }

        public void Set(string key, string item)
        {
            try
            {
                var found = false;
                foreach(var keyValuePair in _settings)
                {
                    if (!keyValuePair.Key.Equals(key)) continue;
                    
                    found = true;
                    // An equal value continues the loop instead of breaking, so a later duplicate
                    // of the key with a different value is the entry that gets updated.
                    if (keyValuePair.Value.Equals(item)) continue; // Nothing to update, no changes
                    keyValuePair.Value = item;
                    SaveRequired = true;
                    break;
                }
                
                // A key that is not found is appended through Add, which sets SaveRequired.
                if (!found) Add(key, item);
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine("ConfigFile.Set " + key + " " + ex.Message, LogMode.Error, SourceThread.System);
            }
        }

        public override string ToString()
        {
            var result = _section + LineFeed;

            // Sort alphabetically, but ignore exceptions
            try
            {
                // OrderBy is stable, so entries with the same key, including all ";" comments,
                // keep their relative order. Replacing _settings means ToString also reorders the
                // list.
                var ordered = _settings.OrderBy(x => x.Key).ToList();
                if (ordered.Count == _settings.Count) _settings = ordered;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine("ConfigFile.ToString " + ex.Message, LogMode.Error, SourceThread.System);
            }

            foreach (var keyValuePair in _settings)
            {
                // For section "TORRINO" with B=2 and A=1, the output is "[TORRINO]\r\nA = 1\r\nB =
                // 2\r\n"; a comment entry becomes a blank line followed by "; text".
                if (keyValuePair.Key.Equals(";")) result += LineFeed + keyValuePair.Key + " " + keyValuePair.Value + LineFeed;
                else result += keyValuePair.Key + " = " + keyValuePair.Value + LineFeed;
            }
            return result;
        }
    }
}
