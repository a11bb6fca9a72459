/*
 * Wraps one web client behind a zone-command and endpoint API. The constructor first prepares the
 * download temp path. It then uses a curl-based client when the settings ask for curl and a curl
 * executable is found, and the HTTP client otherwise. Command builds a zone/command URL, Request
 * turns an endpoint into a full URL through WebHelper.EndPoint with BaseUrl and Module, and
 * RequestFinal passes it to the chosen client. CleanCache removes leftover .txt and .xml files
 * from the same temp folder the curl client writes its request and response files into.
 */
using Torrino.Shared.Common;
using Torrino.Shared.Device;
using Torrino.Shared.Logging;
using Torrino.Shared.Models.Web;
using Torrino.Shared.Player;
using Torrino.Shared.Web.Interfaces;
using System;
using System.IO;
using System.Net;
using System.Collections.Generic;

namespace Torrino.Shared.Web.Api
{
    public class BaseClient
    {
        protected SourceThread SourceThread;
        /// <summary>
        /// Chosen once in the constructor and not replaced afterwards; every request and StatusCode
        /// go through it.
        /// </summary>
        public readonly IWebClient WebRequest;

        public WebApiClientConnectionSettings AppSettings { get; set; }

        /// <summary>
        /// Reports the status left by the last request of the active client.
        /// </summary>
        public HttpStatusCode StatusCode => WebRequest.StatusCode;

        public string BaseUrl { get; set; }
        public string Module { get; set; }

        public BaseClient(WebApiClientConnectionSettings connectionSettings, HttpHeader header, SourceThread thread)
        {
            AppSettings = connectionSettings.Clone();
            // A header argument replaces the auth header from the settings; null keeps the
            // configured one.
            if (header != null) AppSettings.AuthHeader = header;
            SourceThread = thread;
            // Must run before either client is built: it fills in ExternalDownloadTempPath with a
            // trailing separator, and the curl client appends its temp file names directly onto
            // that path.
            if (!Initialized())
            {
                LogWriter.WriteLine("WebApiClientBase Initialization failed, continue.", LogMode.Warning, SourceThread);
            }
            // Curl is kept only if the curl client locates an executable; otherwise control falls
            // through to the HTTP client.
            if (AppSettings.WebServiceMode == WebClientMode.Curl)
            {
                WebRequest = new Clients.CurlClient(AppSettings, thread);
                if (WebRequest.Initialized())
                {
                    return;
                }
            }
            // Rewrites the mode so AppSettings records the client actually in use when curl was
            // not requested or not found.
            AppSettings.WebServiceMode = WebClientMode.HttpRequest;
            WebRequest = new Clients.HttpClient(AppSettings, thread);
        }

        /// <summary>
        /// Always returns true; an exception from creating the folder propagates to the caller.
        /// </summary>
        public bool Initialized()
        {
            CreateDownloadPaths();

            return true;
        }

        public string Command(int zoneIndex, PlayerCommands commandId, params object[] value)
        {
            // GET with no body. Example: zone 2, command Play and values 5 and "abc" give
            // zone/2/command/Play/5/abc?apiKey={apiKey}.
            return Request("GET", FormatRemoteUrl("zone/{ZoneIndex}/command/{CommandId}/", zoneIndex, commandId.ToString(), value));
        }

        public string Command(int zoneIndex, PlayerCommands commandId, string body, params object[] value)
        {
            // Same URL as the GET overload, sent as POST with body as the JSON payload.
            return Request("POST", FormatRemoteUrl("zone/{ZoneIndex}/command/{CommandId}/", zoneIndex, commandId.ToString(), value), body);
        }

        public string FormatRemoteUrl(string baseUrl, int zoneIndex, string commandId, params object[] value)
        {
            string result = baseUrl;
            result = result.Replace("{ZoneIndex}", Convert.ToString(zoneIndex));
            result = result.Replace("{CommandId}", Convert.ToString(commandId));
            if (value != null)
            {
                foreach (var val in value)
                {
                    result += val + "/";
                }
                // A params call with no values passes an empty array, not null, so the loop adds
                // nothing and this still strips the template's trailing slash: zone 2 and Play
                // give zone/2/command/Play?apiKey={apiKey}.
                result = result.Substring(0, result.Length - 1);
            }
            // The {apiKey} placeholder is appended at most once and left as literal text here.
            if (!result.Contains("?apiKey={apiKey}"))
                result += "?apiKey={apiKey}";
            return result;
        }

        public string Request(string httpMethod, string methodEndpoint)
        {
            // Uses the configured timeout, an empty body and no extra headers.
            return RequestFinal(httpMethod, WebHelper.EndPoint(AppSettings, BaseUrl, Module, methodEndpoint), string.Empty, AppSettings.TimeoutInMilliSeconds, null);
        }

        public string Request(string httpMethod, string methodEndpoint, string jsonBody)
        {
            return RequestFinal(httpMethod, WebHelper.EndPoint(AppSettings, BaseUrl, Module, methodEndpoint), jsonBody, AppSettings.TimeoutInMilliSeconds, null);
        }

        public string Request(string httpMethod, string methodEndpoint, string jsonBody, int timeoutInMilliseconds)
        {
            return RequestFinal(httpMethod, WebHelper.EndPoint(AppSettings, BaseUrl, Module, methodEndpoint), jsonBody, timeoutInMilliseconds, null);
        }

        public string Request(string httpMethod, string methodEndpoint, string jsonBody, int timeoutInMilliseconds, List<HttpHeader> headers)
        {
            return RequestFinal(httpMethod, WebHelper.EndPoint(AppSettings, BaseUrl, Module, methodEndpoint), jsonBody, timeoutInMilliseconds, headers);
        }

        /// <summary>
        /// Throws for a null or empty method or URL before any client call; everything else is
        /// passed through unchanged.
        /// </summary>
        private string RequestFinal(string httpMethod, string fullUrl, string jsonBody, int timeoutInMilliseconds, List<HttpHeader> headers)
        {
            if (string.IsNullOrEmpty(httpMethod))
            {
                throw new Exception("Request() The method endpoint cannot be blank or empty");
            }
            if (string.IsNullOrEmpty(fullUrl))
            {
                throw new Exception("Request() The http method cannot be blank or empty");
            }
            return WebRequest.Request(httpMethod, fullUrl, jsonBody, timeoutInMilliseconds, headers);
        }

        public void CleanCache()
        {
            try
            {
                CreateDownloadPaths();
                // Only the top level of the temp folder is scanned; each file has its own try, so
                // one file that cannot be deleted does not stop the rest.
                foreach (var file in Directory.GetFiles(AppSettings.ExternalDownloadTempPath))
                {
                    try
                    {
                        // Ordinal comparison is case-sensitive, so names ending in .TXT or .XML
                        // are kept; these two extensions match the curl client's temp request and
                        // response files.
                        if (file.EndsWith(".txt", StringComparison.Ordinal) |
                            file.EndsWith(".xml", StringComparison.Ordinal))
                        {
                            File.Delete(file);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogWriter.WriteLine(0, "Failed to remove temp file " + file + " " + ex.Message, LogMode.Error, SourceThread);
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached when the folder cannot be created or listed; the error is logged and
                // nothing is thrown.
                LogWriter.WriteLine(0, "Failed to clean the cache directory.  " + ex.Message, LogMode.Error, SourceThread);
            }
        }

        public void CreateDownloadPaths()
        {
            // An empty path defaults to the downloads folder under the application path.
            if (string.IsNullOrEmpty(AppSettings.ExternalDownloadTempPath))
            {
                AppSettings.ExternalDownloadTempPath = Path.Combine(AppSettings.ApplicationPath, Folders.DirDownloads);
            }
            // The trailing separator lets callers append a bare file name to the path.
            if (!AppSettings.ExternalDownloadTempPath.EndsWith(Folders.DirSeperator, StringComparison.Ordinal))
            {
                AppSettings.ExternalDownloadTempPath += Folders.DirSeperator;
            }
            FileSystem.CreateDirectory(AppSettings.ExternalDownloadTempPath);
        }
    }
}
