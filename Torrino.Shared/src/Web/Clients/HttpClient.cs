/*
 * Sends JSON requests and downloads files over HTTP for one caller thread, using a cloned copy of
 * the connection settings for certificates, an auth header and an optional proxy. Request builds a
 * fresh HttpWebRequest per call and returns the body as text, or null on a WebException, leaving
 * the outcome in StatusCode. DownloadFile reuses one WebClientResponse across calls and writes
 * into a name ending in .part. It then records timing in EndTicks and throughput in Speed and
 * renames the file to its final name. Dispose releases that shared download client.
 */
using System;
using System.IO;
using System.Net;
using Torrino.Shared.Device;
using Torrino.Shared.Logging;
using Torrino.Shared.Models.Web;
using Torrino.Shared.Web.Api;
using Torrino.Shared.Web.Interfaces;
using Newtonsoft.Json;

namespace Torrino.Shared.Web.Clients
{
    public class HttpClient : IWebClient, IDisposable
    {
        public string Message { get; } = "";
        public HttpStatusCode StatusCode { get; set; }
        /// <summary>
        /// Bytes per second of the last download larger than MinSpeedLength; smaller downloads
        /// leave the previous value unchanged.
        /// </summary>
        public double Speed { get; set; }
        /// <summary>
        /// Holds the elapsed ticks briefly after a transfer, but every DownloadFile call that gets
        /// past proxy setup overwrites it in its finally block with DateTime.Now.Ticks at exit.
        /// </summary>
        public long EndTicks { get; set; }
        public long StartTicks { get; set; }

        private WebApiClientConnectionSettings Settings { get; }
        /// <summary>
        /// Shared by all DownloadFile calls, so headers added to it persist; it is recreated only
        /// if it has become null.
        /// </summary>
        private WebClientResponse WebClientDownload { get; set; }
        private readonly SourceThread _sourceThread;

        private const string ExtensionPart = ".part";
        private const int MinSpeedLength = 500000;

        public HttpClient(WebApiClientConnectionSettings connectionSettings, SourceThread thread)
        {
            WebClientDownload = new WebClientResponse();
            Settings = connectionSettings.Clone();
            _sourceThread = thread;
        }

        public void Dispose()
        {
            WebClientDownload?.Dispose();
        }

        public bool Initialized()
        {
            return true;
        }

        /// <summary>
        /// Headers go on in order: the settings' auth header (when it has a name), then each entry
        /// of headers. A timeout of 0 keeps HttpWebRequest's default. Returns the whole response
        /// body as a string; any WebException yields null, while other exceptions, such as the
        /// InvalidOperationException for a missing response stream, reach the caller.
        /// </summary>
        public string Request(string httpMethod, string endPoint, string jsonBody, int timeoutInMilliSeconds, System.Collections.Generic.List<HttpHeader> headers)
        {
            // Preset so that a call failing before a response is read reports Forbidden rather
            // than the value left from an earlier call.
            StatusCode = HttpStatusCode.Forbidden;
            string result;

            try
            {
                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(endPoint);
                // Certificates are ignored for this client's requests only, when its settings ask.
                if (Settings.IgnoreCertificates) httpWebRequest.ServerCertificateValidationCallback = (sender, cert, chain, ssl) => true;

                httpWebRequest.ContentType = "application/json";
                httpWebRequest.Method = httpMethod;
                if (timeoutInMilliSeconds != 0) httpWebRequest.Timeout = timeoutInMilliSeconds;
                
                if(Settings.AuthHeader != null && !string.IsNullOrEmpty(Settings.AuthHeader.Name)) httpWebRequest.Headers.Add(Settings.AuthHeader.Name, Settings.AuthHeader.Key);
                
                if (headers != null)
                {
                    foreach (var header in headers)
                    {
                        httpWebRequest.Headers.Add(header.Name, header.Key);
                    }
                }

                if (!string.IsNullOrEmpty(Settings.ProxyServer))
                {
                    // The proxy has bypassOnLocal false, so local addresses also go through it.
                    WebProxy proxy = new WebProxy(Settings.ProxyServer, false, null);

                    if (!string.IsNullOrEmpty(Settings.ProxyUser))
                    {
                        proxy.Credentials = new NetworkCredential(Settings.ProxyUser, Settings.ProxyPassword);
                    }

                    httpWebRequest.Proxy = proxy;
                }

                if (!string.IsNullOrEmpty(jsonBody))
                {
                    var encoding = new System.Text.UTF8Encoding();
                    var bytes = encoding.GetBytes(jsonBody);

                    // ContentLength counts encoded bytes, not characters: {"a":"é"} is 9
                    // characters but 10 UTF-8 bytes.
                    httpWebRequest.ContentLength = bytes.Length;

                    using (var requestStream = httpWebRequest.GetRequestStream())
                        requestStream.Write(bytes, 0, bytes.Length);
                }

                // GetResponse sends the request; HTTP error statuses arrive as WebException and go
                // to the catch blocks, so StatusCode is updated here only for a successful
                // response.
                using (var httpResponse = (HttpWebResponse)httpWebRequest.GetResponse())
                using (var streamReader = new StreamReader(httpResponse.GetResponseStream() ?? throw new InvalidOperationException()))
                {
                    result = streamReader.ReadToEnd();
                    StatusCode = httpResponse.StatusCode;
                }
            }
            catch (WebException e) when ((e.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.NotFound)
            {
                // A 404 is logged at Debug, any other WebException at Verbose; only the URL before
                // '?' is written, keeping the query with the apiKey out of the log.
                LogWriter.WriteLine("Request " + endPoint.Split('?')[0] + " " + e, LogMode.Debug, _sourceThread);
                return null;
            }
            catch (WebException e)
            {
                LogWriter.WriteLine("Request " + endPoint.Split('?')[0] + " " + e, LogMode.Verbose, _sourceThread);
                return null;
            }
            
            return result;
        }
        
        public DownloadResult DownloadFile(string sourceFileUrl, string destinationFolder, long destinationBytes)
        {
            return DownloadFile(
                sourceFileUrl.Substring(0, sourceFileUrl.LastIndexOf('/')), 
                Path.GetFileName(sourceFileUrl), destinationFolder, Path.GetFileName(sourceFileUrl), new NetworkCredential(Settings.ProxyUser, Settings.ProxyPassword), Settings.ProxyServer, String.Empty);
        }
        /// <summary>
        /// Returns ProxyFailed when the proxy cannot be built, DownloadFailed when the transfer,
        /// status read or rename throws or the file is empty, otherwise DownloadOk.
        /// </summary>
        public DownloadResult DownloadFile(string sourceFileUrl, string sourceFileName, string destinationFolder, string destinationFileName, NetworkCredential proxyServerUser, string proxyServer, string reDirectFileOutput)
        {
            StartTicks = DateTime.Now.Ticks;

            sourceFileUrl = sourceFileUrl.Replace('\\', '/');
            destinationFolder = destinationFolder.Replace('\\', '/');
            sourceFileName = sourceFileName.Replace('\\', '/');

            // A trailing '/' is enforced so the plain concatenations below form a path: folder
            // C:\data becomes C:/data/ and the part file C:/data/name.part.
            if (!sourceFileUrl.EndsWith("/", StringComparison.Ordinal))
            {
                sourceFileUrl += "/";
            }
            if (!destinationFolder.EndsWith("/", StringComparison.Ordinal))
            {
                destinationFolder += "/";
            }
            
            if (WebClientDownload == null)
            {
                WebClientDownload = new WebClientResponse();
            }
            WebClientDownload.IgnoreCertificates = Settings.IgnoreCertificates;

            // A non-empty reDirectFileOutput replaces the composed URL entirely; it must be an
            // absolute URI, since the Uri constructor throws here outside any try.
            Uri downloadUri = reDirectFileOutput == "" ? new Uri(sourceFileUrl + sourceFileName) : new Uri(reDirectFileOutput);

            try
            {
                if (System.IO.File.Exists(destinationFolder + destinationFileName))
                {
                    FileInfo info = new FileInfo(destinationFolder + destinationFileName);

                    // Only a file whose attributes are exactly ReadOnly is reset; ReadOnly
                    // combined with other flags fails this equality and is left as it is.
                    if (info.Attributes == FileAttributes.ReadOnly)
                    {
                        info.Attributes = FileAttributes.Normal;
                    }
                }
            }
            catch (Exception e)
            {
                LogWriter.WriteLine("Failed to set file attributes to Normal " + e, LogMode.Warning, SourceThread.Downloader);
            }

            // The proxy is set only when credentials are passed and proxyServer is non-empty;
            // otherwise the reused client keeps whatever Proxy it already had.
            if (proxyServerUser != null)
            {
                try
                {
                    if (!string.IsNullOrEmpty(proxyServer))
                    {
                        WebClientDownload.Proxy = WebHelper.SetupProxy(proxyServerUser.UserName, proxyServerUser.Password, proxyServer);
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                    return DownloadResult.ProxyFailed;
                }
            }

            try
            {
                try
                {
                    long startTicks = DateTime.Now.Ticks;
                    long endTicks;

                    if (Settings.AuthHeader != null && !string.IsNullOrEmpty(Settings.AuthHeader.Name))
                    {
                        // Because the client persists between calls, the auth header is added only
                        // when no value under that name exists yet, so it is not repeated.
                        var existingHeader = WebClientDownload.Headers.GetValues(Settings.AuthHeader.Name);

                        if (existingHeader == null)
                            WebClientDownload.Headers.Add(Settings.AuthHeader.Name, Settings.AuthHeader.Key);
                    }

                    WebClientDownload.DownloadFile(downloadUri, destinationFolder + destinationFileName + ExtensionPart);
                    StatusCode = WebClientDownload.StatusCode();

                    endTicks = DateTime.Now.Ticks;

                    try
                    {
                        EndTicks = endTicks - startTicks;

                        long timeTaken = endTicks - startTicks;
                        // Ticks are 100-nanosecond units, so dividing by 10,000,000 gives seconds:
                        // 25,000,000 ticks is 2.5 s.
                        double timeTakenInSeconds = timeTaken / 10000000.0;

                        FileInfo fileInfo = new FileInfo(destinationFolder + destinationFileName + ExtensionPart);

                        if (!(fileInfo.Length > 0))
                        {
                            try
                            {
                                FileSystem.DeleteFile(destinationFolder + destinationFileName + ExtensionPart);
                                return DownloadResult.DownloadFailed;
                            }
                            catch (Exception e)
                            {
                                LogWriter.WriteLine("Failed to delete " + fileInfo.Name + " " + e.Message, LogMode.Warning, SourceThread.Downloader);
                            }
                        }

                        if (fileInfo.Length > MinSpeedLength) //Bigger than 500k is valid, less is suspect as 'tiny' files can download on 1s - higher speed 
                        {
                            if (timeTakenInSeconds >= 0)
                            {
                                // Example: 2,000,000 bytes in 4 s gives a Speed of 500,000 bytes
                                // per second.
                                Speed = fileInfo.Length / timeTakenInSeconds; //Bytes per second 
                            }
                            else
                            {
                                // A negative interval between the two clock readings stores a
                                // fixed Speed of 10.
                                Speed = 10;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        LogWriter.WriteLine("Failed to calculate download speed " + e, LogMode.Warning, SourceThread.Downloader);
                    }

                    //Rename downloaded file, remove '.part'
                    FileSystem.Move(destinationFolder + destinationFileName + ExtensionPart, destinationFolder + destinationFileName);

                }
                catch (Exception e)
                {
                    // Any failure in the download, status read or rename removes the partial file
                    // and reports DownloadFailed; the exception is not rethrown.
                    LogWriter.WriteLine("DownloadFile " + e.Message, LogMode.Verbose, SourceThread.Downloader);
                    FileSystem.DeleteFile(destinationFolder + destinationFileName + ExtensionPart);
                    return DownloadResult.DownloadFailed;
                }
            }
            finally
            {
                EndTicks = DateTime.Now.Ticks;
            }

            return DownloadResult.DownloadOk;
        }
    }
}
