/*
 * Builds a temporary root folder of WAV tones under content, plus any extra text files. It then
 * runs the StandInServer program from the build output with dotnet, serving that root on a free
 * port. Console output is collected, and the constructor returns only once the start line appears.
 * Requests then holds everything the server has printed. Get and Post call it by paths relative to
 * Url, and Dispose stops it and removes the folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;

namespace DownloadPlayer.Tests.Support
{
    /// <summary>
    /// The stand-in server of stubs/Server on a free port, serving a folder of generated tones.
    /// </summary>
    public sealed class StandInServer : IDisposable
    {
        private readonly Process _process;
        /// <summary>
        /// Written by the output handlers on other threads, so it is always read and written under
        /// its own lock.
        /// </summary>
        private readonly StringBuilder _output = new StringBuilder();

        /// <param name="files">more files for the folder, by relative path</param>
        public StandInServer(IDictionary<string, string> files = null, params (string File, int Seconds)[] media)
        {
            Root = Path.Combine(Path.GetTempPath(), "server-" + Guid.NewGuid().ToString("N"));
            // With no media given, three default tracks of 20, 25 and 15 seconds are written.
            // Media paths are relative to Root/content.
            if (media.Length == 0) media = new[] { ("music/Alpha Band - First Song.wav", 20), ("music/Beta Group - Second Song.wav", 25), ("music/Gamma Trio - Third Song.wav", 15) };
            foreach (var (file, seconds) in media) Tone(Path.Combine(Root, "content", file), seconds);
            foreach (var file in files ?? new Dictionary<string, string>())
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(Root, file.Key)));
                // Extra files are relative to Root itself, not content. They are written after the
                // tones, so they replace a tone at the same path.
                File.WriteAllText(Path.Combine(Root, file.Key), file.Value);
            }

            var port = PlayerFolder.FreePort();
            Url = "http://127.0.0.1:" + port + "/";
            var info = new ProcessStartInfo("dotnet", "\"" + Path.Combine(Repository.Output, "server", "DownloadPlayer.StandInServer.dll") + "\" --port " + port + " --root \"" + Root + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            _process = Process.Start(info);
            _process.OutputDataReceived += (s, e) => { lock (_output) _output.AppendLine(e.Data); };
            _process.ErrorDataReceived += (s, e) => { lock (_output) _output.AppendLine(e.Data); };
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();
            // Waits up to 60 s for the start line; the timeout text holds the output as it was
            // when the wait began.
            PlayerFolder.Wait(() => { lock (_output) return _output.ToString().Contains("Stand-in server on"); }, 60, "the stand-in server\n" + _output);
        }

        public string Root { get; }
        public string Url { get; }

        public string Requests
        {
            get { lock (_output) return _output.ToString(); }
        }

        public string Get(string path)
        {
            using (var client = new WebClient()) return client.DownloadString(Url + path);
        }

        public string Post(string path, string json)
        {
            using (var client = new WebClient())
            {
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                return client.UploadString(Url + path, json);
            }
        }

        /// <summary>
        /// Writes a WAV file of a tone, 8 kHz mono, of the given length.
        /// </summary>
        public static void Tone(string path, int seconds)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            const int rate = 8000;
            // 8000 samples per second of 16-bit mono. For example, 20 s gives 160000 samples,
            // which is 320000 data bytes.
            var samples = rate * seconds;
            using (var writer = new BinaryWriter(File.Create(path)))
            {
                writer.Write(Encoding.ASCII.GetBytes("RIFF"));
                // The RIFF size is the file length minus 8, that is the 36 header bytes after this
                // field plus the data. For 20 s it is 320036.
                writer.Write(36 + samples * 2);
                writer.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
                writer.Write(16);
                // Format 1 (PCM), one channel, 8000 samples per second, 16000 bytes per second,
                // block align 2, 16 bits per sample.
                writer.Write((short)1);
                writer.Write((short)1);
                writer.Write(rate);
                writer.Write(rate * 2);
                writer.Write((short)2);
                writer.Write((short)16);
                writer.Write(Encoding.ASCII.GetBytes("data"));
                writer.Write(samples * 2);
                // A 440 Hz sine with amplitude 8000, well inside the 16-bit range.
                for (var i = 0; i < samples; i++) writer.Write((short)(8000 * Math.Sin(2 * Math.PI * 440 * i / rate)));
            }
        }

        public void Dispose()
        {
            try { if (!_process.HasExited) _process.Kill(); } catch { }
            _process.WaitForExit(5000);
            try { Directory.Delete(Root, true); } catch { }
        }
    }
}
