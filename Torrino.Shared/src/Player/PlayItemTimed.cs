/*
 * Builds a timed playlist entry from one line of a Now Playing playlist and classifies its media
 * by file extension. Parse splits the line on a '#', tab, '#' separator and fills title, artist,
 * reference, duration, file name and start time. It then sets the advert, parent and visual flags
 * and calls ParseMediaType. Lines with too few fields are treated as a stream, a music file or an
 * unknown item, judged by their extension. ParseMediaType looks the extension up in the
 * SupportedMedia lists in a fixed order and sets HasVideo, IsVisual or IsParent; for web and
 * streaming items it also reads the file's text into ExtraData after filling the URL placeholders.
 * Update later turns a millisecond position into whole seconds and a percentage of
 * DurationInSeconds.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Torrino.Shared.Player
{
   public class PlayItemTimed : PlayItemBase
    {

       /// <summary>
       /// Both spellings of the licence placeholder are accepted, and ReplaceUrlPlaceHolders swaps
       /// each of them for the same licence value.
       /// </summary>
       private const string UrlPlaceholderLicensekey = "#LICENSEKEY#";
       private const string UrlPlaceholderLicencekey = "#LICENCEKEY#";
       private const string UrlPlaceholderChannelid = "#CHANNELID#";
       private const string UrlPlaceholderStoreid = "#STOREID#";
       /// <summary>
       /// When this placeholder appears in a web or streaming file, ReadExtraData sets
       /// IsWebWithParentDurationPlaceholder before replacing it.
       /// </summary>
       private const string UrlPlaceholderParentduration = "#PARENTDURATION#";

       /// <summary>
       /// Both stay -1 unless Parse reads a line with at least six fields.
       /// </summary>
       public long EndTimeInSeconds = -1;
       public long StartTimeInSeconds = -1;

       /// <summary>
       /// Builds an empty item: text fields are empty strings, Reference is "0", PlayTimeInSeconds
       /// is -1, and the item is a non-advert parent with no video and no visual flag.
       /// </summary>
       public PlayItemTimed()
       {
           Title = "";
           Artist = "";
           Reference = "0";
           Duration = "";
           FileName = "";
           PlayTime = "";
           PlayTimeInSeconds = -1;
           Seek = 0;
           DurationInSeconds = 0;
           PositionInSeconds = 0.0;
           EndTime = "";
           IsAdvert = false;
           HasVideo = false;
           IsVisual = false;
           IsParent = true;
       }

       /// <summary>
       /// Init a playlist item with a Now Playing Playlist
       /// </summary>
       /// <param name="playListItem">The input Now Playing Playlist data to parse</param>
       public PlayItemTimed(string playListItem, string musicExtension, string streamingExtension)
       {
           // Passes -1 as the parent play time, so an advert line with a normal non-negative play
           // time stays a parent and is not made visual; the returned time is discarded.
           Parse(playListItem, -1, musicExtension, streamingExtension);
       }

       /// <summary>
       /// Returns the unique artist identifier
       /// </summary>
       public int ArtistId { get; set; }

       /// <summary>
       /// Track duration
       /// </summary>
       public string Duration { get; set; }

       /// <summary>
       /// Track reference (base 1, ignore 0 target)
       /// </summary>
       public string Reference { get; set; }

       /// <summary>
       /// Time in day hh:mm:ss track should start
       /// </summary>
       public string PlayTime { get; set; }

       /// <summary>
       /// Position in Seconds within track to start playback from
       /// </summary>
       public int Seek { get; set; }

       /// <summary>
       /// Get or Set the Duration of the played track.
       /// </summary>
       public int DurationInMs { get; set; }

       /// <summary>
       /// Tells the player to log play even if 10seconds doesn't pass
       /// </summary>
       public bool ForcePlayLogging { get; set; }

       /// <summary>
       /// Get or Set the position in the played track.
       /// </summary>
       public int PositionInMilliSeconds { get; set; }


       /// <summary>
       /// Play progress in %
       /// </summary>
       public int Progress { get; set; }

       public string EndTime {get;set;}

       public bool IsAdvert { get; set; }

       public bool HasVideo { get; set; }

       public bool HasAudio { get; set; }

       public bool IsVisual { get; set; }

       public bool IsParent { get; set; }

       public bool IsVisible { get; set; }

       public string ExtraData { get; set; }

       /// <summary>
       /// Gets or sets the media type.
       /// </summary>
       /// <value>
       /// The type of the media.
       /// </value>
       public PlayItemType MediaType { get; set; }

       /// <summary>
       /// Set by ReadExtraData when the file text held the #PARENTDURATION# placeholder before it
       /// was replaced.
       /// </summary>
       public bool IsWebWithParentDurationPlaceholder { get; set; }

       /// <summary>
       /// Update the playback position and progress of the track
       /// </summary>
       /// <param name="position">Playback position in ms</param>
       public void Update(int position)
       {
           PositionInMilliSeconds = position;

           // Example: position 45500 with DurationInSeconds 180 gives dpos 45.5, PositionInSeconds
           // 45, and Progress 25, since 45.5/180*100 is 25.27 and the decimals are cut off.
           double dpos = (double) position / 1000D;
           PositionInSeconds = (int) dpos;
           double dd = (double) DurationInSeconds;
           var pp = dpos / dd * 100.00D;

           Progress = (int) pp;
       }

       /// <summary>
       /// Returns the time to hand to the next line's parse. For a non-advert line this is that
       /// line's play time plus its duration; otherwise it is the parentPlayTimeInSeconds passed
       /// in. Example: a music line at 10:00:00 lasting 00:03:30 returns 36210, and an advert line
       /// parsed after it is compared with 36210.
       /// </summary>
       public long Parse(string playListItem, long parentPlayTimeInSeconds, string musicExtension, string streamingExtension)
       {
           // -1 means just use the parents playtime

           long adPlayTimeInSeconds = -1;
           // The capture group makes Regex.Split keep each '#', tab, '#' separator in the array,
           // so fields sit at the even indices 0, 2, 4, 6, 8 and 10 and separators at the odd
           // ones.
           Regex regEx = new Regex("(#\t#)");

           string[] playListItemSplit = regEx.Split(playListItem);

           // An upper bound of 10 or more means at least eleven elements, that is at least six
           // fields; a line with only five fields falls through to the extension checks.
           if (playListItemSplit.GetUpperBound(0) >= 10)
           {
               Title = FormatTitle(playListItemSplit[0]);
               Artist = playListItemSplit[2];
               Reference = playListItemSplit[4];
               Duration = playListItemSplit[6];
               FileName = playListItemSplit[8];
               PlayTime = playListItemSplit[10];
               // TimeSpan.Parse throws on a PlayTime or Duration it cannot read, and nothing in
               // this method catches it, so the exception reaches the caller.
               PlayTimeInSeconds = (int) TimeSpan.Parse(playListItemSplit[10]).TotalSeconds;
               DurationInSeconds = (int) TimeSpan.Parse(Duration).TotalSeconds;
               // The end time is the start plus the length, e.g. 36000 + 210 = 36210.
               EndTimeInSeconds = PlayTimeInSeconds + DurationInSeconds;
               StartTimeInSeconds = PlayTimeInSeconds;
               IsVisual = false;

               // An item is an advert if its artist is ADVERT in any letter case or if its
               // BaseMediaType equals the Advert playlist type.
               if (Artist.ToLower() == "ADVERT".ToLower() || BaseMediaType == (int)PlaylistType.Advert)

               {
                   IsAdvert = true;
                   // An advert timed earlier than parentPlayTimeInSeconds becomes a visual,
                   // non-parent item; one at or after that time stays a parent and is not visual.
                   if (PlayTimeInSeconds < parentPlayTimeInSeconds)
                   {
                       IsVisual = true;
                       IsParent = false;
                   }
                   else
                   {
                       IsParent = true;
                       IsVisual = false;
                   }
               }
               else
               {
                   IsAdvert = false;
                   IsParent = true;
                   // Only non-advert lines set the returned time, which repeats the
                   // DurationInSeconds calculation from the Duration text.
                   adPlayTimeInSeconds = PlayTimeInSeconds + (int)TimeSpan.Parse(Duration).TotalSeconds;
               }

               // The media type is worked out with an empty media path and empty licence, channel
               // and store values, so for web or streaming items ReadExtraData opens FileName as
               // given and swallows any failure.
               var mt = ParseMediaType(string.Empty, FileName, string.Empty, String.Empty, string.Empty, 0);

               MediaType = mt;
           }
           else
           {

               // For short lines the whole line is taken as the file name. The line is lower-cased
               // before the ordinal suffix test, so an extension passed in with capitals never
               // matches.
               if (playListItem.ToLower().EndsWith(streamingExtension, StringComparison.Ordinal))
               {
                   Artist = "Playing...";
                   Title = "Stream";
                   // Stream and music entries get a fixed one-hour Duration text, but
                   // DurationInSeconds and the play times are not set here.
                   Duration = "01:00:00";
                   FileName = playListItem;
               }
               else if (playListItem.ToLower().EndsWith(musicExtension, StringComparison.Ordinal))
               {
                   Artist = "Playing...";
                   Title = "Music";
                   Duration = "01:00:00";
                   FileName = playListItem;
               }
               else
               {
                   // Other short lines keep their existing Duration, and MediaType is set on none
                   // of the short-line paths.
                   Title = "Unknown";
                   Artist = "Unknown";
                   FileName = playListItem;
               }
           }

           // -1 means no non-advert line set a time, so the caller's value is passed back
           // unchanged.
           if (adPlayTimeInSeconds == -1) return parentPlayTimeInSeconds;
           return adPlayTimeInSeconds;
       }

       /// <summary>
       /// Cuts the title before its first '(' and trims it, so 'Song (Live)' becomes 'Song'.
       /// Substring stops at index-1, which drops the '(' and the one character before it. A '(' at
       /// index 0, or no '(' at all, leaves the text unchanged.
       /// </summary>
       public string FormatTitle(string unformattedTitle)
       {
           var titleFormatted = unformattedTitle;

           int index = titleFormatted.IndexOf('(');

           if (index > 0)
           {
               titleFormatted = titleFormatted.Substring(0, index - 1).Trim();
           }

           return titleFormatted;

       }

       /// <summary>
       /// Sets MediaType from the item's own FileName, using the given path and placeholder values.
       /// </summary>
       public void ParseMediaType(string mediaPath, string licence, string channelId, string storeId, int parentDurationInSeconds)
       {
           MediaType = ParseMediaType(mediaPath, FileName, licence, channelId, storeId,  parentDurationInSeconds);
       }
       /// <summary>
       /// Returns Error for a null or empty name and Unknown when no list holds the extension; it
       /// also changes the item's flags as a side effect.
       /// </summary>
       public PlayItemType ParseMediaType(string mediaPath, string fileName, string licence, string channelId, string storeId, int parentDurationInSeconds)
       {
           if (string.IsNullOrEmpty(fileName)) return PlayItemType.Error;
           // A trailing extension from Security.File.Extension() is removed first, so the media
           // extension underneath is the one matched.
           if (fileName.EndsWith(Shared.Common.Security.File.Extension(), StringComparison.Ordinal))
           {
               fileName = fileName.Substring(0, fileName.Length - Shared.Common.Security.File.Extension().Length);
           }
           PlayItemType type = PlayItemType.Unknown;
           // The extension is lower-cased and its dot trimmed, e.g. 'Clip.MP4' gives 'mp4'.
           var extension = Path.GetExtension(fileName).ToLower().Trim(Convert.ToChar("."));

           // An Advert BaseMediaType marks the item as an advert even when its artist is not
           // ADVERT.
           if (BaseMediaType == (int)PlaylistType.Advert) IsAdvert = true;

           // The lists are checked in a fixed order and the first match wins; 'mpg' is in both
           // Video and Image, so it is always classed as Video.
           if (SupportedMedia.Audio.IndexOf(extension) != -1)
           {
               type = PlayItemType.Audio;

               IsVisual = false;

                // Audio adverts become non-visual parents, which undoes the visual, non-parent
                // flags Parse sets for an advert timed before its parent.
                if (IsAdvert)
                {
                    IsParent = true;
                }

                return type;
           }
           
           // Video only sets HasVideo; IsVisual and IsParent keep whatever values they had before.
           if (SupportedMedia.Video.IndexOf(extension) != -1)
           {
               type = PlayItemType.Video;

               HasVideo = true;

               return type;
           }

           if (SupportedMedia.Command.IndexOf(extension) != -1)
           {
               type = PlayItemType.Command;

               return type;
           }

           if (SupportedMedia.Image.IndexOf(extension) != -1)
           {
               type = PlayItemType.Image;

               IsVisual = true;

               return type;
           }

           // Web and streaming items both read their file text into ExtraData; web items also
           // count as visual.
           if (SupportedMedia.Web.IndexOf(extension) != -1)
           {
               type = PlayItemType.Web;

               IsVisual = true;

               ReadExtraData(mediaPath, fileName, licence, channelId, storeId, parentDurationInSeconds);
               return type;
           }

           if (SupportedMedia.Rss.IndexOf(extension) != -1)
           {
               type = PlayItemType.Rss;

               IsVisual = true;

               return type;
           }

           if (SupportedMedia.Streaming.IndexOf(extension) != -1)
           {
               type = PlayItemType.Streaming;

               IsVisual = false;
               // Streaming items are forced to be non-visual parents, whatever Parse set before.
               IsParent = true;

               ReadExtraData(mediaPath, fileName, licence, channelId, storeId, parentDurationInSeconds);

               return type;
           }

           // The text of a NowNext file decides the type: NEXT in any letter case gives
           // NextPlaying, while NOW or anything else gives NowPlaying. This read is not inside a
           // try, so a missing file throws to the caller.
           if (SupportedMedia.NowNext.IndexOf(extension) != -1)
           {
               String contents;
               using (System.IO.StreamReader r = new StreamReader(Path.Combine(mediaPath, fileName)))
               {
                   // Newlines become spaces and the ends are trimmed, so 'next\r\n' becomes
                   // 'next'.
                   contents = r.ReadToEnd().Replace('\n', ' ').Trim();
               }

               if (string.Equals(contents, "NOW", StringComparison.CurrentCultureIgnoreCase))
               {
                   type = PlayItemType.NowPlaying;
               }
               else if (string.Equals(contents, "NEXT", StringComparison.CurrentCultureIgnoreCase))
               {
                   type = PlayItemType.NextPlaying;
               }
               else
               {
                   type = PlayItemType.NowPlaying;
               }

               IsVisual = true;
               return type;
           }

         
           return type;
       }

       /// <summary>
       /// Reads the file only once: if ExtraData already has text, the method returns at once and
       /// the first value stays. The text is flattened to one line and its placeholders are filled.
       /// It is stored only if Uri.TryCreate accepts it as a relative or absolute URI. Any read
       /// error is caught and leaves ExtraData as it was.
       /// </summary>
       private void ReadExtraData(string mediaPath, string fileName, string licence, string channelId, string storeId, int parentDurationInSeconds)
       {
           if (!string.IsNullOrEmpty(ExtraData)) return;

           try
           {
               string contents;
               using (var r = new StreamReader(Path.Combine(mediaPath, fileName)))
               {
                   contents = r.ReadToEnd().Replace('\n', ' ').Trim();

                    // The flag is recorded before the replacement, because after it the
                    // placeholder text is gone.
                    if (contents.Contains(UrlPlaceholderParentduration))
                    {
                        IsWebWithParentDurationPlaceholder = true;
                    }

                    contents = ReplaceUrlPlaceHolders(contents, licence, channelId, storeId, parentDurationInSeconds);

                   if (Uri.TryCreate(contents, UriKind.RelativeOrAbsolute, out _))
                   {
                       ExtraData = contents;
                   }
               }
           }
           catch {}
       }

       /// <summary>
       /// Replaces every occurrence of each placeholder. Both licence spellings get the same value,
       /// and the duration is written as a plain integer, e.g. #PARENTDURATION# with 300 becomes
       /// 300.
       /// </summary>
       public static string ReplaceUrlPlaceHolders(string url, string licence, string channelId, string storeId, int parentDurationInSeconds)
       {
           return url
               .Replace(UrlPlaceholderLicencekey, licence)
               .Replace(UrlPlaceholderLicensekey, licence)
               .Replace(UrlPlaceholderChannelid, channelId)
                .Replace(UrlPlaceholderStoreid, storeId)
               .Replace(UrlPlaceholderParentduration, parentDurationInSeconds.ToString());
        }

       /// <summary>
       /// The HasVideo value is labelled IsVideo in this text.
       /// </summary>
       public override string ToString()
       {
           return "Title=" + Title + ", Artist=" + Artist + ", Reference=" + Reference + ", Duration=" + Duration + ", FileName=" + FileName + ", PlayTime=" + PlayTime + ", PlayTimeInSeconds=" + PlayTimeInSeconds + ", Seek=" + Seek + ", DurationInSeconds=" + DurationInSeconds + ", PositionInSeconds=" + PositionInSeconds + ", EndTime=" + EndTime + ", IsAdvert=" + IsAdvert + ", IsVideo=" + HasVideo + ", IsParent=" + IsParent + ", IsVisual=" + IsVisual + ",MediaType=" + MediaType + ";";
       }
   }
}
