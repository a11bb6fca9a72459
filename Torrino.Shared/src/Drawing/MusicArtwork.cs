/*
 * Builds artwork locations for tracks, events, styles and user playlists, either as relative paths
 * appended to a base URL or as files under a local folder. Remote paths insert a size folder
 * chosen by GetImageQualityPath. Local lookups test File.Exists, mostly following a chain from
 * track image to style image to style_default.png, and return an empty string when nothing is
 * found. Two helpers move image bytes as Base64 text, one reading and one writing.
 */
using System;
using System.IO;
using Torrino.Shared.Discover;
using Torrino.Shared.Player;

namespace Torrino.Shared.Drawing
{
    public static class MusicArtwork
    {
        /// <summary>
        /// Only the DiscoverPlaylistTrack overload compares against this value, where it selects
        /// the genre image outright.
        /// </summary>
        public const int GenreStyleId = 1;
        public const string PrefixStyle = "style_";
        public const string SuffixStyle = ".png";
        public const string SuffixAlbum = ".jpg";
        public const string DefaultImage = "default";
        public const string UserImage = "image";
        public const string UrlTrackArtwork = "stills/trackartwork";
        public const string UrlEventArtwork = "stills/eventartwork";
        public const string UrlStyleArtwork = @"images/style-icons-min";
        public const string UrlUserPlaylistArtwork = @"content/stills/eventartwork/userplaylistartwork/300/";
        /// <summary>
        /// Appends the playlist id and .jpg to the fixed user-playlist folder; "42" ends in
        /// userplaylistartwork/300/42.jpg.
        /// </summary>
        public static string UserArtworkUrl(string playlistId)
        {
            return UrlUserPlaylistArtwork + playlistId + SuffixAlbum;
        }
       
        /// <summary>
        /// Concatenates url, style-icon folder, size folder, style_ prefix and .png without
        /// inserting a separator, so url must end with its own slash. With checkExists, the result
        /// is tested as a local file path and an empty string is returned if the file is absent.
        /// </summary>
        public static string FindStyleImageUri(string url, string style, bool checkExists, ImageQuality quality)
        {
            var styleUrl = url + @"images/style-icons-min/" + GetImageQualityPath(quality) + PrefixStyle + style + SuffixStyle;
            if (!checkExists) return styleUrl;
            return File.Exists(styleUrl) ? styleUrl : string.Empty;
        }

        /// <summary>
        /// Produces the same track-artwork path as FindAlbumImageUri below.
        /// </summary>
        public static string FindStyleImageUri(string url, string trackId, ImageQuality quality)
        {
            return url + @"stills/trackartwork/" + GetImageQualityPath(quality) + trackId + SuffixAlbum;
        }

        /// <summary>
        /// For example, url "base/", trackId "123" and Medium give
        /// "base/stills/trackartwork/150/123.jpg".
        /// </summary>
        public static string FindAlbumImageUri(string url, string trackId, ImageQuality quality)
        {
            return url + @"stills/trackartwork/" + GetImageQualityPath(quality) + trackId + SuffixAlbum;
        }

        /// <summary>
        /// Same pattern under the event-artwork folder, keyed by profile id.
        /// </summary>
        public static string FindEventImageUri(string url, string profileId, ImageQuality quality)
        {
            return url + @"stills/eventartwork/" + GetImageQualityPath(quality) + profileId + SuffixAlbum;
        }

        /// <summary>
        /// Maps quality to a size folder with a trailing slash: Low 32, Medium 150, High 300,
        /// StyleVeryHigh 500 and StyleUltra 1000. Any other value falls back to 300.
        /// </summary>
        private static string GetImageQualityPath(ImageQuality quality)
        {
            switch (quality)
            {
                case ImageQuality.Low:
                    {
                        return Convert.ToString(32) + "/";
                    }
                case ImageQuality.Medium:
                    {
                        return Convert.ToString(150) + "/";
                    }
                case ImageQuality.High:
                    {
                        return Convert.ToString(300) + "/";
                    }
                case ImageQuality.StyleVeryHigh:
                    {
                        return Convert.ToString(500) + "/";
                    }
                case ImageQuality.StyleUltra:
                    {
                        return Convert.ToString(1000) + "/";
                    }
                    
            }
            return Convert.ToString(300) + "/";
        }

        /// <summary>
        /// Returns the local style image path, or an empty string when the file is absent; this
        /// matches the next overload with checkExists set to true.
        /// </summary>
        public static string FindLocalStyleUri(string path, string styleId)
        {
            var styleUrl = Path.Combine(path, PrefixStyle + styleId + SuffixStyle);
            return File.Exists(styleUrl) ? styleUrl : string.Empty;
        }

        public static string FindLocalStyleUri(string path, string styleId, bool checkExists)
        {
            var styleUrl = Path.Combine(path, PrefixStyle + styleId + SuffixStyle);
            if (!checkExists) return styleUrl;
            return File.Exists(styleUrl) ? styleUrl : string.Empty;
        }

        /// <summary>
        /// Returns file contents as Base64 text rather than a path: the track's .jpg first, then
        /// the style .png if fallBackToStyle allows, otherwise an empty string. The whole file is
        /// read into memory at once.
        /// </summary>
        public static string FindLocalImageUriToInt64(string path, string trackId, string styleId, bool fallBackToStyle)
        {
            var trackImage = trackId;
            var imageUrl = Path.Combine(path, trackImage + SuffixAlbum);
            if (File.Exists(imageUrl))
            {
                return Convert.ToBase64String(File.ReadAllBytes(imageUrl));
            }

            if (fallBackToStyle)
            {
                imageUrl = Path.Combine(path, PrefixStyle + styleId + SuffixStyle);
                if (File.Exists(imageUrl))
                {
                    return Convert.ToBase64String(File.ReadAllBytes(imageUrl));
                }
            }

            return string.Empty;
        }

        public static void SaveFileInt64(string path, string fileId, string fileData)
        {
            // Decoding first means bad Base64 throws a FormatException before any file is created.
            // FileMode.Create then overwrites any existing fileId.jpg.
            var tempfileData = Convert.FromBase64String(fileData);

            var downloadfile = Path.Combine(path, fileId + SuffixAlbum);


            using (var fs = new FileStream(downloadfile, FileMode.Create))
            {
                fs.Write(tempfileData, 0, tempfileData.Length);
            }
        }


        /// <summary>
        /// Returns the track .jpg path if it exists; otherwise, with fallbackToStyle, defers to
        /// FindLocalStyleImageUri, else returns empty. Unlike the PlayItem overload, it never tries
        /// style_default.png.
        /// </summary>
        public static string FindLocalImageUri(string path, string trackId, string styleId, bool fallbackToStyle)
        {
            var trackImage = trackId;
            var imageUrl = Path.Combine(path, trackImage + SuffixAlbum);
            if (File.Exists(imageUrl)) return imageUrl;
            if (fallbackToStyle) return FindLocalStyleImageUri(path, styleId);

            return string.Empty;
        }

        public static string FindLocalStyleImageUri(string path, string styleId)
        {
            var imageUrl = Path.Combine(path, PrefixStyle + styleId + SuffixStyle);
            if (File.Exists(imageUrl)) return imageUrl;

            return string.Empty;
        }

        /// <summary>
        /// Performs the same lookup as FindLocalStyleImageUri.
        /// </summary>
        public static string FindLocalGenreImageUri(string path, string styleId)
        {
            var imageUrl = Path.Combine(path, PrefixStyle + styleId + SuffixStyle);
            if (File.Exists(imageUrl)) return imageUrl;
            return string.Empty;
        }

        /// <summary>
        /// Builds the .jpg path without checking that the file exists.
        /// </summary>
        public static string FindLocalImageUri(string path, string trackId)
        {
            var trackImage = trackId;
            var imageUrl = Path.Combine(path, trackImage + SuffixAlbum);

            return imageUrl;
        }

        /// <summary>
        /// Cuts the folder prefix off the found image path: path "/art/" with image "/art/a.jpg"
        /// gives "a.jpg", while "/art" gives "/a.jpg". Returns empty when nothing is found.
        /// </summary>
        public static string FindLocalImageUriBasePath(string path, PlayItem playitem, bool fallBackToStyle)
        {
            var basepath = string.Empty;

            var imageUrl = FindLocalImageUri(path, playitem, fallBackToStyle);
            if (!string.IsNullOrEmpty(imageUrl))
                basepath = imageUrl.Substring(path.Length);

            return basepath;
        }

        public static string FindLocalImageUri(string path, PlayItem playitem, bool fallBackToStyle)
        {
            // The track id is the file name without directory or extension, so "rock/123.mp3"
            // gives "123". The chain then tries 123.jpg, the style .png when allowed, and finally
            // style_default.png.
            var trackId = Path.GetFileNameWithoutExtension(playitem.FileName);
            var imageUrl = Path.Combine(path, trackId + SuffixAlbum);
            if (File.Exists(imageUrl)) return imageUrl;

            if (fallBackToStyle)
            {
                imageUrl = Path.Combine(path, PrefixStyle + playitem.StyleId + SuffixStyle);
                if (File.Exists(imageUrl)) return imageUrl;
            }

            imageUrl = Path.Combine(path, @"style_default.png");
            if (File.Exists(imageUrl)) return imageUrl;

            return string.Empty;
        }


        /// <summary>
        /// Same chain as the PlayItem overload, but without the style step.
        /// </summary>
        public static string FindLocalImageUri(string path, PlayItemBase playItemBase)
        {
            var trackId = Path.GetFileNameWithoutExtension(playItemBase.FileName);
            var imageUrl = Path.Combine(path, trackId + SuffixAlbum);
            if (File.Exists(imageUrl)) return imageUrl;

            imageUrl = Path.Combine(path, @"style_default.png");
            if (File.Exists(imageUrl)) return imageUrl;

            return string.Empty;
        }

        public static string FindLocalImageUri(string path, DiscoverPlaylistTrack playitem, bool fallBackToStyle, int artworkStyleId)
        {
            if (playitem == null)
                return string.Empty;

            // The track id comes from the file name part of PreviewUrl.
            var trackId = Path.GetFileNameWithoutExtension(playitem.PreviewUrl);
            var imageUrl = Path.Combine(path, trackId + SuffixAlbum);

            // With the genre artwork style, the genre .png path is returned whether or not that
            // file exists, skipping both the track image and the default.
            if (artworkStyleId == GenreStyleId)
            {
                imageUrl = Path.Combine(path, PrefixStyle + playitem.GenreId + SuffixStyle);
                if (File.Exists(imageUrl)) return imageUrl;
                return imageUrl;
            }

            if (File.Exists(imageUrl)) return imageUrl;

            if (fallBackToStyle)
            {
                imageUrl = Path.Combine(path, PrefixStyle + playitem.GenreId + SuffixStyle);
                if (File.Exists(imageUrl)) return imageUrl;
            }

            imageUrl = Path.Combine(path, @"style_default.png");
            if (File.Exists(imageUrl)) return imageUrl;

            return String.Empty;
        }
    }
}
