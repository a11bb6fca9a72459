/*
 * Formats playlist names, track counts, track details and progress values into display strings for
 * the player UI.
 */
using Torrino.Shared.Utilities;
using System;

namespace Torrino.Shared.Player
{
    public static class SharedUiHelper
    {
        /// <summary>
        /// Turns underscores into spaces and drops a leading "ap - " in any case, e.g. "AP_-_Chill"
        /// becomes "AP - Chill" and then "Chill".
        /// </summary>
        public static string FormatBlockName(string playlistName)
        {
            playlistName = playlistName.Replace("_", " ");
            if (playlistName.ToLower().StartsWith("ap - ", StringComparison.Ordinal))
            {
                return playlistName.Substring("ap - ".Length).Trim();
            }
            return playlistName;
        }

        /// <summary>
        /// Null becomes empty; text longer than size is cut to size characters plus "...", so the
        /// result can be size + 3 long.
        /// </summary>
        public static string FormatArtistTitle(string value, int size)
        {
            if (string.IsNullOrEmpty(value))
            {
                value = string.Empty;
            }
            value = TextCase.ConvertCase(value, ChangeCase.NormalCase);
            if (value.Length > size)
            {
                return value.Substring(0, size) + "...";
            }
            return value;
        }

        public static string FormatPlaylistName(string name , bool timedPlaylist)
        {
            if (name == null)
            {
                return string.Empty;
            }
            if (!timedPlaylist)
            {
                return "Playlist: " + SharedUiHelper.FormatBlockName(name);
            }
            return "Timed: " + SharedUiHelper.FormatBlockName(name);
        }

        public static string FormatPlaylistName(string language, string name, bool timedPlaylist)
        {
            if (name == null)
            {
                return string.Empty;
            }
            if (!timedPlaylist)
            {
                return language + ": " + SharedUiHelper.FormatBlockName(name);
            }
            return "Timed: " + SharedUiHelper.FormatBlockName(name);
        }

        /// <summary>
        /// Estimates the running time at 240 seconds per track using integer division: 10 tracks
        /// give 2400 s, which is 0 hours, so it shows 40mins; 30 tracks give 7200 s and show 2hrs.
        /// </summary>
        public static string FormatPlaylistCount(int count)
        {
            if (count == 0)
            {
                return string.Empty;
            }
            int result = count * 240 / 60 / 60;
            if (result == 0)
            {
                result = count * 240 / 60;
                return count.ToString() + " Tracks " + result.ToString() + "mins";
            }
            return count.ToString() + " Tracks " + result.ToString() + "hrs";
        }
        /// <summary>
        /// Works like the overload above but takes the duration in seconds; from 3600 upward it
        /// shows whole hours only, e.g. 5400 shows 1hrs.
        /// </summary>
        public static string FormatPlaylistCount(int count, int duration)
        {
            if (count == 0)
            {
                return string.Empty;
            }
            int result = duration / 60 / 60;
            if (result == 0)
            {
                result = duration / 60;
                return count.ToString() + " Tracks " + result.ToString() + "mins";
            }
            return count.ToString() + " Tracks " + result.ToString() + "hrs";
        }

        /// <summary>
        /// The language text replaces the word Tracks in the output.
        /// </summary>
        public static string FormatPlaylistCount(string language, int count, int duration)
        {
            if (count == 0)
            {
                return string.Empty;
            }
            int result = duration/60/60;
            if (result == 0)
            {
                result = duration/60;
                return count.ToString() + " " + language + " " + result.ToString() + "mins";
            }
            return count.ToString() + " " + language + " " + result.ToString() + "hrs";
        }

        /// <summary>
        /// Returns empty when the item has no primary genre.
        /// </summary>
        public static string FormatTrackDetails(PlayItemBase playitem)
        {
            if (string.IsNullOrEmpty(playitem.Genre1))
            {
                return string.Empty;
            }
            return playitem.Genre1.ToUpper() + ",  " + playitem.Era.ToString() + ",  " + playitem.Bpm.ToString() + "bpm ";
        }

        /// <summary>
        /// Clamps a 0–100 percentage to a 0–1 fraction, e.g. 45 gives 0.45 and 150 gives 1.
        /// </summary>
        public static float FormatProgress(int progress)
        {
            if (progress <= 0)
            {
                return 0f;
            }
            if (progress >= 100)
            {
                return 1f;
            }
            return progress / 100f;
        }
    }
}
