/*
 * Static downloader helpers: one checks whether the current local day and hour fall inside a
 * configured window, and two convert lists into TrackInfo. Each catches any exception, logs it as
 * a downloader error and returns a fallback value instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using Torrino.Shared.Logging;
using Torrino.Shared.Player;

namespace Torrino.Shared.Downloader
{
    public static class DownloadHelper
    {
        public static bool DownloadTimeReady(string validDays, string validTime)
        {
            try
            {
                // An empty day or time setting means no restriction.
                if (string.IsNullOrEmpty(validDays)) return true;
                if (string.IsNullOrEmpty(validTime)) return true;

                // Today's three-letter en-GB day name, lower-cased, must appear somewhere in
                // validDays. For example, on a Wednesday "mon,wed" matches through "wed".
                if (validDays.ToLower().IndexOf(DateTime.Now.ToString("ddd", new CultureInfo("en-GB")).ToLower(), StringComparison.Ordinal) == -1)
                    return false;
                // The current hour, as two-digit 24-hour text, must appear as a substring of
                // validTime. At 09:30, "08,09,10" contains "09", so the result is true.
                if (validTime.ToLower().IndexOf(DateTime.Now.ToString("HH", new CultureInfo("en-GB")), StringComparison.Ordinal) != -1)
                    return true;
                return false;
            } catch(Exception ex)
            {
                LogWriter.WriteLine("DownloadTimeReady " + ex, LogMode.Error, SourceThread.Downloader);
                //Always return timeReady on exception
                return true;
            }
        }

        public static List<TrackInfo> ConvertPlayItemToTrackInfo(List<PlayItem> playlist)
        {
            var list = new List<TrackInfo>();

            try
            {
                // A null playlist throws here, and the catch returns an empty list rather than a
                // partial one. PlaylistId is not copied and stays 0 in every result.
                foreach (var item in playlist)
                {
                    // Server path and file name are joined with a forward slash: "music/rock" and
                    // "a.mp3" give "music/rock/a.mp3".
                    var track = new TrackInfo
                    {
                        FileName = item.ServerPath + "/" + item.FileName,
                        Length = item.FileLength,
                        StyleId = item.StyleId,
                        BaseMediaType = item.BaseMediaType,
                        Md5Sum = item.Md5Sum,
                        HasArtwork = item.HasArtwork,
                        Artist = item.Artist,
                        Title = item.Title
                    };
                    list.Add(track);
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine("ConvertPlayItemToTrackInfo " + ex, LogMode.Error, SourceThread.Downloader);
                return new List<TrackInfo>();
            }

            return list;
        }

        public static List<TrackInfo> ConvertTrackInfoToPreview(List<TrackInfo> downloadPlaylist, int maxItemCount)
        {
            var list = new List<TrackInfo>();

            var prevId = 0;
            var count = 0;
            try
            {
                foreach (var item in downloadPlaylist)
                {
                    // Items whose PlaylistId equals prevId are skipped. Because prevId starts at
                    // 0, items with PlaylistId 0 are skipped until prevId changes. With
                    // maxItemCount 2 and ids 5,5,5,5,7: the first three 5s are added, and the
                    // third makes count 3, so prevId becomes 5 and count resets. The fourth 5 is
                    // then skipped and the 7 is added, giving four items.
                    if (prevId != item.PlaylistId)
                    {
                        list.Add(item);
                        count++;

                        if(count > maxItemCount)
                        {
                            prevId = item.PlaylistId;
                            count = 0;
                        }
                    }
                    
                }
            }
            catch (Exception ex)
            {
                // On failure, the items gathered so far are still returned.
                LogWriter.WriteLine("ConvertPlayItemToTrackInfo " + ex, LogMode.Error, SourceThread.Downloader);
            }
            return list;
        }
    }
}
