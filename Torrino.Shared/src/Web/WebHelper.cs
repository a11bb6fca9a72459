/*
 * Builds request URLs and proxies for the web clients. FormatUrl joins parts with single slashes
 * into a Uri, and EndPoint assembles base, module and method route with the API key and an
 * optional alternate URL and port. FormatEndPoint ensures a trailing slash, and SetupProxy makes
 * an optional authenticated WebProxy.
 */
using System;
using System.Net;

namespace Torrino.Shared.Web
{
    public static class WebHelper
    {
        //Used to invoke a web Method or web service request on URL endpoint
        public const int ProcessTimeoutInMsShort = 30000;
        public const int ProcessTimeoutInMsLong = 120000;
        public const int MaximumTimeOut = 3600000; //60 minutes

        public const string ContentType = "application/json; charset=utf-8";
        public const string AcceptAll = "*/*";

        public const string UrlSeperator = "/";

        public static Uri FormatUrl(params string[] urlParts)
        {
            string url = string.Empty;

            for (int i = 0; i < urlParts.Length; i++)
            {
                string part = urlParts[i];
                if (part.Length > 0)
                {
                    // A part ending in '/' is kept whole even if it also starts with one, so "/a/"
                    // keeps its leading slash.
                    if (part.EndsWith(UrlSeperator, StringComparison.Ordinal))
                    {
                        url += part;
                    }
                    else if (part.StartsWith(UrlSeperator, StringComparison.Ordinal))
                    {
                        url += part.Substring(1, part.Length - 1) + UrlSeperator;
                    }
                    else
                    {
                        url += part + UrlSeperator;
                    }
                }
            }

            if (url.EndsWith(UrlSeperator, StringComparison.Ordinal))
            {
                url = url.Substring(0, url.Length - 1);
            }

            return new Uri(url);
        }

        public static string EndPoint(WebApiClientConnectionSettings settings, string baseUrl, string module, string methodEndpoint)
        {
            {
                string baseSeperator = "";
                string moduleSeperator = "";

                methodEndpoint = methodEndpoint.Replace(EndPoints.ApiKeyQueryParameter, settings.ApiKey);

                if (!string.IsNullOrEmpty(settings.AlternateUrl))
                {
                    baseUrl = settings.AlternateUrl;
                }

                if (!baseUrl.EndsWith(UrlSeperator, StringComparison.Ordinal))
                {
                    baseSeperator = UrlSeperator;
                }

                if (module.StartsWith(UrlSeperator, StringComparison.Ordinal))
                {
                    module = module.Substring(1, module.Length - 1);
                }

                if (!string.IsNullOrEmpty(module))
                {
                    if (!module.EndsWith(UrlSeperator, StringComparison.Ordinal))
                    {
                        moduleSeperator = UrlSeperator;
                    }
                }

                // The port is inserted right after the host, before any path of the base.
                if (string.IsNullOrEmpty(settings.AltPort))
                    return baseUrl + baseSeperator + module + moduleSeperator + methodEndpoint;
                else
                {
                    int schemeEnd = baseUrl.IndexOf("://", StringComparison.Ordinal);
                    int hostEnd = baseUrl.IndexOf(UrlSeperator, schemeEnd < 0 ? 0 : schemeEnd + 3, StringComparison.Ordinal);
                    if (hostEnd < 0)
                        hostEnd = baseUrl.Length;
                    return baseUrl.Insert(hostEnd, ":" + settings.AltPort) + baseSeperator + module + moduleSeperator + methodEndpoint;
                }
            }
        }

        public static string FormatEndPoint(string url)
        {
            if (!url.EndsWith(UrlSeperator, StringComparison.Ordinal))
            {
                return url + UrlSeperator;
            }
            else
                return url;
        }

        /// <summary>
        /// Returns null for an empty server; credentials are attached only when a user name is
        /// given, and bypassOnLocal is false.
        /// </summary>
        public static WebProxy SetupProxy(string proxyUser, string proxyPassword, string proxyServer)
        {
            if (!string.IsNullOrEmpty(proxyServer))
            {
                NetworkCredential credential = null;

                if (!string.IsNullOrEmpty(proxyUser))
                {
                    credential = new NetworkCredential(proxyUser, proxyPassword);
                }

                WebProxy proxy = new WebProxy(proxyServer, false, null);

                if (credential != null)
                {
                    proxy.Credentials = credential;
                }

                return proxy;
            }
            else
                return null;
        }
    }
}
