/*
 * A case-insensitive lookup from file extension to the HTTP Content-Type value for files the local
 * web server returns.
 */
using System;
using System.Collections.Generic;

namespace Torrino.Shared.Common
{
    /// <summary>
    /// Keys keep their leading dot and match regardless of case, so ".PNG" and ".png" both give
    /// "image/png". The indexer throws KeyNotFoundException for an unlisted extension, so
    /// TryGetValue suits unknown files.
    /// </summary>
    public static class HttpHelper
    {
        /// <summary>
        /// Content types of the files the local web server hands out, by extension with its dot.
        /// </summary>
        public static readonly Dictionary<string, string> MimeTypes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { ".html", "text/html" },
            { ".htm", "text/html" },
            { ".css", "text/css" },
            { ".js", "application/javascript" },
            { ".json", "application/json" },
            { ".xml", "application/xml" },
            { ".txt", "text/plain" },
            { ".png", "image/png" },
            { ".jpg", "image/jpeg" },
            { ".jpeg", "image/jpeg" },
            { ".gif", "image/gif" },
            { ".svg", "image/svg+xml" },
            { ".ico", "image/x-icon" },
            { ".webp", "image/webp" },
            { ".woff", "font/woff" },
            { ".woff2", "font/woff2" },
            { ".ttf", "font/ttf" },
            { ".mp3", "audio/mpeg" },
            { ".wav", "audio/wav" },
            { ".ogg", "audio/ogg" },
            { ".mp4", "video/mp4" }
        };
    }
}
