/*
 * Carries out web requests and file downloads by starting an external curl process. Initialized
 * builds the proxy string and locates a curl executable: either the configured one, or the first
 * existing path from a fixed list. Request writes any body to a temp .xml file and builds the
 * command line in CurlStartInfo. It pipes the credential options through standard input, waits,
 * maps curl's exit code to a status, and reads the response back from a temp .txt file before
 * deleting both files. DownloadFile follows the same start-and-pipe pattern, but writes into a
 * temp or destination folder and reports a DownloadResult.
 */
using Torrino.Shared.Device;
using Torrino.Shared.Logging;
using Torrino.Shared.Models.Web;
using Torrino.Shared.Web.Api;
using Torrino.Shared.Web.Interfaces;
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Collections.Generic;

namespace Torrino.Shared.Web.Clients
{
    public class CurlClient : IWebClient
    {
        /// <summary>
        /// Process wait limits: 3600000 ms is one hour and 144000000 ms is forty hours.
        /// DownloadFile uses the longer one when the expected size reaches LargeFileUpperLimit
        /// (1000000000 bytes).
        /// </summary>
        private const int StandardTimeOutMs = 3600000;
        private const int LargeFileTimeOutMs = 144000000;
        private const int LargeFileUpperLimit = 1000000000;
        private SourceThread SourceThread { get; }
        /// <summary>
        /// Placeholder in the search list, replaced by Settings.ApplicationPath as plain text
        /// before each existence check.
        /// </summary>
        private const string ApplicationPath = "<APPPATH>";
        private WebApiClientConnectionSettings Settings { get; }

        /// <summary>
        /// Searched in order; the first path that exists is used.
        /// </summary>
        private readonly string[] _curlLocations = new string[]
        {
            "/usr/bin/curl",
            ApplicationPath + "/bin/curl",
            "/system/xbin/curl",
            "/data/local/bin/curl",
            "C:\\Windows\\System32\\curl.exe",
            ApplicationPath + "bin\\curl.exe",
        };

        /// <summary>
        /// Built by Initialized from the proxy settings and used by CurlStartInfo; DownloadFile
        /// builds its own proxy string instead.
        /// </summary>
        private string CurlProxy { get; set; }

        /// <summary>
        /// The options that carry credentials (the proxy with its user, and the headers), in
        /// curl's config format. curl reads them from its standard input (-K -), so they are not
        /// shown on its command line.
        /// </summary>
        private string CurlConfig { get; set; } = "";

        /// <summary>
        /// Escapes backslashes before quotes so the backslashes added for quotes are not doubled
        /// again. Example: name header and value a"b give header = "a\"b" followed by a newline.
        /// </summary>
        private static string ConfigOption(string name, string value)
        {
            return name + " = \"" + value.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"\n";
        }

        public CurlClient(WebApiClientConnectionSettings connectionSettings, SourceThread thread)
        {
            Settings = connectionSettings.Clone();
            SourceThread = thread;
            // The result is ignored here; BaseClient calls Initialized again to decide whether to
            // keep curl.
            Initialized();
        }

        public bool Initialized()
        {
            try
            {
                // The proxy string is set only when a proxy server is configured; with a user it
                // takes the form user:password@server.
                if (!string.IsNullOrEmpty(Settings.ProxyServer))
                {
                    if (string.IsNullOrEmpty(Settings.ProxyUser))
                    {
                        CurlProxy = Settings.ProxyServer;
                    }
                    else
                    {
                        CurlProxy = Settings.ProxyUser + ":" + Settings.ProxyPassword + "@" + Settings.ProxyServer;
                    }
                }
                // A configured executable that exists is used as-is and skips the search.
                if (File.Exists(Settings.ExternalDownloaderApp)) return true;
                foreach (var location in _curlLocations)
                    {
                    var appLocation = location.Replace(ApplicationPath, Settings.ApplicationPath);
                    if (File.Exists(appLocation))
                    {
                        LogWriter.WriteLine(0, "Curl Initialized() " + appLocation, LogMode.Debug, SourceThread);
                        Settings.ExternalDownloaderApp = appLocation;
                        return true;
                    }
                }
                // No curl was found; BaseClient falls back to the HTTP client on this result.
                return false;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(0, "Initialized() " + ex.Message, LogMode.Error, SourceThread);
                return false;
            }
        }

        public HttpStatusCode StatusCode { get; set; }
        /// <summary>
        /// Set by DownloadFile around each download; Request leaves them untouched.
        /// </summary>
        public long EndTicks { get; set; }
        public long StartTicks { get; set; }

        /// <summary>
        /// Perform a request via curl.
        /// </summary>
        /// <param name="httpMethod">The HTTP method to use for the request.</param>
        /// <param name="endPoint">The end point for the request.</param>
        /// <param name="jsonBody">The json body to use in the request.</param>
        /// <param name="timeoutInMilliseconds">The timeout for the request in milliseconds.</param>
        /// <param name="headers">Extra headers if required.</param>
        /// <returns>Returns a string with the response data.  If the call fails.. returns an empty string.</returns>
        public string Request(string httpMethod, string endPoint, string jsonBody, int timeoutInMilliseconds, List<HttpHeader> headers)
        {
            Process process = new Process();
            string response = string.Empty;
            // Both temp files share one random number so request and response pair up, for example
            // 12345.xml and 12345.txt. The folder path must end in a separator because the name is
            // appended directly.
            int tRand = new Random().Next(int.MaxValue);
            string responseFile = Settings.ExternalDownloadTempPath + tRand + ".txt";

            string requestFile = Settings.ExternalDownloadTempPath + tRand + ".xml";
            try
            {
                // Writes nothing for an empty body, and CurlStartInfo then adds no -d option.
                WriteRequest(requestFile, jsonBody);
                // CurlStartInfo resets CurlConfig, so the extra headers have to be appended after
                // this call or they would be lost.
                ProcessStartInfo processInfo = CurlStartInfo(requestFile, responseFile, httpMethod, endPoint, jsonBody, timeoutInMilliseconds);
                if (headers != null)
                {
                    foreach (var header in headers)
                    {
                        if (header != null && !string.IsNullOrEmpty(header.Name))
                            CurlConfig += ConfigOption("header", header.Name + ": " + header.Key);
                    }
                }
                process = Process.Start(processInfo);
                // Closing standard input marks the end of the config curl reads through -K -;
                // without it curl would keep waiting for more input.
                process.StandardInput.Write(CurlConfig);
                process.StandardInput.Close();

                try
                {
                    if (process != null)
                    {
                        // The wait is one hour whatever the argument; timeoutInMilliseconds only
                        // bounds curl's connect phase.
                        process.WaitForExit(StandardTimeOutMs);
                        if (!process.HasExited)
                            process.Kill();

                        //ExitCode == 0            then response.status?.code (2XX 3XX)
                        //ExitCode == 6            Couldn't resolve host
                        //ExitCode == 7            Failed to connect to server
                        //ExitCode == 22           then response.status?.code (4XX 5XX)
                        //ExitCode == 28           Operation timeout - CheckReachability
                        //ExitCode == 35           SSL connect error ?

                        if (process.ExitCode == 0)
                        {
                            StatusCode = HttpStatusCode.OK;
                        }
                        else
                        {
                            // With -f, curl exits with 22 on any HTTP error status, so every 4xx
                            // or 5xx response is reported as NotFound and no body is read. This
                            // return still runs the finally, so the process is released and the
                            // temp files are removed.
                            if (process.ExitCode == 22)
                            {
                                StatusCode = HttpStatusCode.NotFound;
                                return string.Empty;
                            }
                            // Any other non-zero exit code becomes InternalServerError and returns
                            // an empty string.
                            StatusCode = HttpStatusCode.InternalServerError;
                            LogWriter.WriteLine(0, "Curl Error: " + process.ExitCode, LogMode.Error, SourceThread);
                            return string.Empty;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An error here is logged, and control still goes on to read the response
                    // file.
                    LogWriter.WriteLine(0, "Curl Error: " + ex.Message, LogMode.Error, SourceThread);
                }

                LogWriter.WriteLine(0, "Curl ExitCode=" + process.ExitCode + " Status Code:" + StatusCode, LogMode.Verbose, SourceThread);
                // A missing response file yields an empty string rather than an error.
                response = ReadResponse(responseFile);
            }
            catch (Exception ex)
            {
                // Covers failures to write the body or start curl; the response stays empty.
                LogWriter.WriteLine(0, "RequestCurl " + ex.Message, LogMode.Error, SourceThread);
            }
            finally
            {
                try
                {
                    try
                    {
                        // Close and Dispose are nested so Dispose runs even when Close throws.
                        process?.Close();
                    }
                    catch (Exception ex)
                    {
                        LogWriter.WriteLine(0, "RequestCurl CloseProcess: " + ex.Message, LogMode.Error, SourceThread);
                    }
                }
                finally
                {
                    process?.Dispose();
                }

                //Clean temp files
                System.Threading.Thread.Sleep(1000);
                // Cleanup runs one second after the process is released, on success and on every
                // error path.
                CleanTempFiles(requestFile, responseFile);
            }
            return response;
        }

        /// <summary>
        /// Write the request to file for POST/PUT requests.
        /// </summary>
        /// <param name="requestFile">The path of the request file to write to.</param>
        /// <param name="jsonBody">The body contents of the post.</param>
        private void WriteRequest(string requestFile, string jsonBody)
        {
            if (!string.IsNullOrEmpty(jsonBody))
            {
                // StreamWriter's default encoding is UTF-8 without a byte order mark, matching the
                // charset in the Content-Type header.
                using (var streamWriter = new StreamWriter(requestFile))
                {
                    streamWriter.Write(jsonBody);
                }
            }
        }

        /// <summary>
        /// Read the response from file as a string.
        /// </summary>
        /// <param name="responseFile">The path of the file to be read.</param>
        /// <returns>Contents of the file as a string.</returns>
        private string ReadResponse(string responseFile)
        {
            string response = "";
            if (File.Exists(responseFile))
            {
                using (StreamReader streamReader = new StreamReader(responseFile))
                {
                    response = streamReader.ReadToEnd();
                }
            }
            return response;
        }

        /// <summary>
        /// Delete temporary files if they exist.
        /// </summary>
        /// <param name="requestFile">Path of the request file.</param>
        /// <param name="responseFile">Path of the response file.</param>
        private void CleanTempFiles(string requestFile, string responseFile)
        {
            // Each file is checked separately because the request file exists only when a body was
            // sent.
            if (File.Exists(requestFile))
            {
                FileSystem.DeleteFile(requestFile);
            }
            if (File.Exists(responseFile))
            {
                FileSystem.DeleteFile(responseFile);
            }
        }

        /// <summary>
        /// Wrap a value in quotes so it is passed to curl as a single argument.
        /// </summary>
        /// <param name="value">The value to quote.</param>
        /// <returns>The quoted value.</returns>
        private static string QuoteArgument(string value)
        {
            // An empty value still becomes an empty quoted argument so the options after it keep
            // their positions.
            if (string.IsNullOrEmpty(value)) return "\"\"";
            value = value.Replace("\"", "\\\"");
            // A trailing backslash is doubled so it does not escape the closing quote. Example:
            // C:\tmp\ becomes "C:\tmp\\".
            if (value.EndsWith("\\", StringComparison.Ordinal)) value += "\\";
            return "\"" + value + "\"";
        }

        /// <summary>
        /// Build a ProcessStartInfo for a request.
        /// </summary>
        /// <param name="requestFile">The request file to use.</param>
        /// <param name="responseFile">The response file to use.</param>
        /// <param name="httpMethod">The http method to use for the request.</param>
        /// <param name="endPoint">The endpoint to use for the request.</param>
        /// <param name="jsonBody">The json body to use in the post.</param>
        /// <param name="timeoutInMilliSeconds">The timeout for the process.</param>
        /// <returns></returns>
        private ProcessStartInfo CurlStartInfo(string requestFile, string responseFile, string httpMethod, string endPoint, string jsonBody, int timeoutInMilliSeconds)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo
            {
                FileName = Settings.ExternalDownloaderApp,
                UseShellExecute = false
            };

            // Configured extra arguments come first; -K - tells curl to read config options from
            // standard input, which requires RedirectStandardInput.
            startInfo.Arguments = startInfo.Arguments + Settings.ExternalDownloaderArgs + " -K - ";
            startInfo.RedirectStandardInput = true;
            // Reset on every request so options from a previous call do not carry over; Request
            // adds per-call headers after this returns.
            CurlConfig = "";
            //// Proxy server.
            if (!string.IsNullOrEmpty(Settings.ProxyServer))
            {
                CurlConfig += ConfigOption("proxy", CurlProxy);
            }
            // -f makes curl fail with exit code 22 on HTTP errors, which Request relies on; -s
            // suppresses progress output.
            startInfo.Arguments += " -f ";
            startInfo.Arguments += " -s ";
            // -k turns off certificate verification and is added only when the settings ask for
            // it.
            if (Settings.IgnoreCertificates)
                startInfo.Arguments += " -k";
            startInfo.Arguments += " -H \"Content-Type: application/json; charset=utf-8\"";
            if (Settings.AuthHeader != null && !string.IsNullOrEmpty(Settings.AuthHeader.Name))
                CurlConfig += ConfigOption("header", Settings.AuthHeader.Name + ": " + Settings.AuthHeader.Key);
            if (!string.IsNullOrEmpty(jsonBody))
            {
                // The @ prefix makes curl read the request data from the file WriteRequest
                // created.
                startInfo.Arguments = startInfo.Arguments + " -d " + QuoteArgument("@" + requestFile);
            }

            if (timeoutInMilliSeconds != 0)
            {
                // Converted to whole seconds, rounding up: 1500 ms gives --connect-timeout 2, and
                // zero leaves the option out.
                startInfo.Arguments = startInfo.Arguments + " --connect-timeout " + (long)Math.Ceiling(timeoutInMilliSeconds / 1000.0);
            }
            // The method is inserted unquoted and the URL quoted.
            startInfo.Arguments += " -X " + httpMethod + " " + QuoteArgument(endPoint);
            // Curl writes the body to the response file that Request reads after curl exits.
            startInfo.Arguments = startInfo.Arguments + " -o " + QuoteArgument(responseFile);
            startInfo.WindowStyle = ProcessWindowStyle.Hidden;
            startInfo.CreateNoWindow = true;
            return startInfo;
        }


        /// <summary>
        /// destinationBytes only selects the wait limit; it is not compared with the downloaded
        /// size.
        /// </summary>
        public DownloadResult DownloadFile(string sourceFileUrl, string destinationFolder, long destinationBytes)
        {
            Process process = null;
            ProcessStartInfo startInfo = new ProcessStartInfo();
            StartTicks = System.DateTime.Now.Ticks;
            try
            {
                // destinationFolder gets a trailing slash; the temp path also has its backslashes
                // turned into forward slashes.
                if (!destinationFolder.EndsWith("/", StringComparison.Ordinal))
                {
                    destinationFolder += "/";
                }
                Settings.ExternalDownloadTempPath = Settings.ExternalDownloadTempPath.Replace('\\', '/');
                if (!string.IsNullOrEmpty(Settings.ExternalDownloadTempPath) && !Settings.ExternalDownloadTempPath.EndsWith("/", StringComparison.Ordinal))
                {
                    Settings.ExternalDownloadTempPath = Settings.ExternalDownloadTempPath + "/";
                }
                string downloadParameter = " -o ";
                // if there is some external downloader specified, let's check the parameters for it
                CurlConfig = "";
                // With an auth header, the configured downloader arguments are dropped and rebuilt
                // from the defaults below. These changes to Settings persist, and CurlStartInfo
                // later reads the same ExternalDownloaderArgs.
                if (Settings.AuthHeader != null && !string.IsNullOrEmpty(Settings.AuthHeader.Name))
                {
                    Settings.ExternalDownloaderArgs = "";
                    CurlConfig += ConfigOption("header", Settings.AuthHeader.Name + ": " + Settings.AuthHeader.Key);
                }
                if (string.IsNullOrEmpty(Settings.ExternalDownloaderArgs))
                {
                    Settings.ExternalDownloaderArgs += " -f -s ";
                } // ignore invalid certificates only when configured to do so
                // The flag checks are plain substring tests on the argument string, so a flag
                // already present is not added again.
                if (Settings.IgnoreCertificates && !Settings.ExternalDownloaderArgs.Contains("-k"))
                {
                    Settings.ExternalDownloaderArgs += " -k ";
                } // make sure it trows erros
                if (!Settings.ExternalDownloaderArgs.Contains("-f"))
                {
                    Settings.ExternalDownloaderArgs += " -f ";
                } // use silent, no statistics
                if (!Settings.ExternalDownloaderArgs.Contains("-s"))
                {
                    Settings.ExternalDownloaderArgs += " -s ";
                }
                string downloaderProxyUrl;
                // Unlike Request, the proxy string is rebuilt from the current settings on each
                // download.
                if (string.IsNullOrEmpty(Settings.ProxyUser))
                {
                    downloaderProxyUrl = Settings.ProxyServer;
                }
                else
                {
                    downloaderProxyUrl = Settings.ProxyUser + ":" + Settings.ProxyPassword + "@" + Settings.ProxyServer;
                }
                // if there is a proxy server, use it
                if (!string.IsNullOrEmpty(downloaderProxyUrl) && !Settings.ExternalDownloaderArgs.Contains(" --proxy "))
                {
                    CurlConfig += ConfigOption("proxy", downloaderProxyUrl);
                }
                startInfo.FileName = Settings.ExternalDownloaderApp;
                // there is an optional temp path for curl, that should be a tmpfs disk to avoid disk access

                if (!string.IsNullOrEmpty(Settings.ExternalDownloadTempPath))
                {
                    startInfo.Arguments = Settings.ExternalDownloaderArgs + " " + QuoteArgument(sourceFileUrl) + downloadParameter +
                                          QuoteArgument(Path.Combine(Settings.ExternalDownloadTempPath,
                                              Path.GetFileName(sourceFileUrl)));
                }

                else
                {
                    startInfo.Arguments = Settings.ExternalDownloaderArgs + " " + QuoteArgument(sourceFileUrl) + downloadParameter +
                                          QuoteArgument(Path.Combine(destinationFolder, Path.GetFileName(sourceFileUrl)));
                }
                startInfo.Arguments += " -K -";
                startInfo.RedirectStandardInput = true;
                startInfo.UseShellExecute = false;
                startInfo.CreateNoWindow = true;
                startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                process = Process.Start(startInfo);
                process.StandardInput.Write(CurlConfig);
                process.StandardInput.Close();
                int timeout = StandardTimeOutMs;
                // At 1000000000 bytes or more, the wait rises from one hour to forty hours.
                if (destinationBytes >= LargeFileUpperLimit)
                {
                    timeout = LargeFileTimeOutMs;
                }
                if (process != null)
                {
                    // A download still running at the limit is killed and reported as a timeout.
                    if (!process.WaitForExit(timeout))
                    {
                        process.Kill();
                        return DownloadResult.EternalDownloaderTimeOut;
                    }
                    StatusCode = process.ExitCode == 0 ? HttpStatusCode.OK : HttpStatusCode.InternalServerError;

                    // Any non-zero exit code, including 22 from -f on an HTTP error, returns
                    // ExitCodeInvalid without touching the destination.
                    if (process.ExitCode != 0)
                    {
                        return DownloadResult.ExternalDownloaderExitCodeInvalid;
                    }
                }
                string destination = Path.Combine(destinationFolder, Path.GetFileName(sourceFileUrl));
                string tempDestination = Path.Combine(Settings.ExternalDownloadTempPath, Path.GetFileName(sourceFileUrl));
                // The move is skipped when the temp and destination paths are the same; an
                // existing destination file is deleted first.
                if (!string.IsNullOrEmpty(Settings.ExternalDownloadTempPath) && tempDestination != destination)
                {
                    FileSystem.DeleteFile(destination);
                    FileSystem.Move(tempDestination, destination);
                }
                return DownloadResult.DownloadOk;
            }
            catch (Exception ex)
            {
                // Exceptions, including one from the move, are logged, a still-running curl is
                // killed, and ExternalDownloaderException is returned.
                LogWriter.WriteLine(0, "Curl " + ex.Message, LogMode.Error, SourceThread);
                if (process != null && !process.HasExited)
                    process.Kill();
                return DownloadResult.ExternalDownloaderException;
            }
            finally
            {
                // Set in finally so EndTicks minus StartTicks covers every outcome.
                EndTicks = System.DateTime.Now.Ticks;
                process?.Dispose();
            }
        }
    }
}
