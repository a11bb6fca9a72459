/*
 * Remote client for a player's channels. Every method sends a PlayerCommands value and a channel
 * index to the inherited Command call. For queries, it deserializes the returned string with
 * JsonSerializer into status objects, play items, playlists, settings or log lists. Commands with
 * arguments pass them either as a single value or as an object array whose element order matters.
 * The artwork methods skip Command and send a plain GET with the file name as the route, and Test
 * probes a "test" route with a temporary timeout.
 */
using Torrino.Shared.Configuration;
using Torrino.Shared.Downloader;
using Torrino.Shared.Logging;
using Torrino.Shared.Player.Remote.Interfaces;
using System.Collections.Generic;

using IJsonSerializer = Torrino.Shared.Web.IJsonSerializer;
using JsonSerializer = Torrino.Shared.Web.JsonSerializer;
using BaseClient = Torrino.Shared.Web.Api.BaseClient;
using WebApiClientConnectionSettings = Torrino.Shared.Web.WebApiClientConnectionSettings;
using System.Net;

namespace Torrino.Shared.Player.Remote.Client
{
    // ReSharper disable once InconsistentNaming
    public class ChannelApi: BaseClient, IChannel
    {
        /// <summary>
        /// The base receives null for its second argument. Module defaults to "v1/remote/" only
        /// when the connection settings leave it unset, so an explicitly configured module is kept.
        /// </summary>
        public ChannelApi(WebApiClientConnectionSettings connectionSettings, SourceThread thread) : base(connectionSettings, null, thread)
        {
            if (string.IsNullOrEmpty(BaseUrl)) //probably a localhost or device ip request
            {
            }
            // string.IsNullOrEmpty treats both null and "" as unset: a Module of "" becomes
            // "v1/remote/", while a configured value such as "v2/custom/" stays as it is.
            if (string.IsNullOrEmpty(Module)) //probably a localhost or device ip request
            {
                Module = "v1/remote/";
            }
        }
        
        #region STATUS'S AND SUMMARY DATA

        /// <summary>
        /// The query methods in this region share one pattern: send the command for channel index
        /// and deserialize the reply. The generic argument must match the JSON the player returns
        /// for that particular command.
        /// </summary>
        public ChannelStatus Status(int index)
        {
            return JsonSerializer.Deserialize<ChannelStatus>(Command(index, PlayerCommands.Status));
        }

        public PlayItemBase NowPlaying(int index)
        {
            return JsonSerializer.Deserialize<PlayItemBase>(Command(index, PlayerCommands.NowPlaying));
        }

        public PlayItemBase PrimaryVisual(int index)
        {
            return JsonSerializer.Deserialize<PlayItemBase>(Command(index, PlayerCommands.PrimaryVisual));
        }

        public PlayItemBase SecondaryVisual(int index)
        {
            return JsonSerializer.Deserialize<PlayItemBase>(Command(index, PlayerCommands.SecondaryVisual));
        }

        /// <summary>
        /// Here the method name differs from the command name: Playlist sends
        /// SubmitCurrentPlaylist, Discover sends SubmitDiscoverPlaylist and Adverts sends
        /// SubmitAdvertPlaylist.
        /// </summary>
        public List<PlayItemBase> Playlist(int index)
        {
            return JsonSerializer.Deserialize<List<PlayItemBase>>(Command(index, PlayerCommands.SubmitCurrentPlaylist));
        }

        public List<PlayItemBase> Discover(int index)
        {
            return JsonSerializer.Deserialize<List<PlayItemBase>>(Command(index, PlayerCommands.SubmitDiscoverPlaylist));
        }

        public List<PlayItemBase> Adverts(int index)
        {
            return JsonSerializer.Deserialize<List<PlayItemBase>>(Command(index, PlayerCommands.SubmitAdvertPlaylist));
        }

        public List<PlayItemBase> DistinctAdverts(int index)
        {
            return JsonSerializer.Deserialize<List<PlayItemBase>>(Command(index, PlayerCommands.DistinctAdvert));
        }

        public List<PlayItemBase> PrimaryVisuals(int index)
        {
            return JsonSerializer.Deserialize<List<PlayItemBase>>(Command(index, PlayerCommands.PrimaryVisuals));
        }

        public List<PlayItemBase> SecondaryVisuals(int index)
        {
            return JsonSerializer.Deserialize<List<PlayItemBase>>(Command(index, PlayerCommands.SecondaryVisuals));
        }

        /// <summary>
        /// Timeslots, Events and Playlists deserialize into ZonePlaylist lists rather than
        /// PlayItemBase lists, and Downloads deserializes into TrackInfo.
        /// </summary>
        public List<ZonePlaylist> Timeslots(int index)
        {
            return JsonSerializer.Deserialize<List<ZonePlaylist>>(Command(index, PlayerCommands.SubmitTimeSlots));
        }

        public List<TrackInfo> Downloads(int index)
        {
            return JsonSerializer.Deserialize<List<TrackInfo>>(Command(index, PlayerCommands.SubmitDownloadPlaylist));
        }

        public List<PlayItemBase> History(int index)
        {
            return JsonSerializer.Deserialize<List<PlayItemBase>>(Command(index, PlayerCommands.History));
        }

        public List<ZonePlaylist> Events(int index)
        {
            return JsonSerializer.Deserialize<List<ZonePlaylist>>(Command(index, PlayerCommands.SubmitEvents));
        }

        public List<ZonePlaylist> Playlists(int index)
        {
            return JsonSerializer.Deserialize<List<ZonePlaylist>>(Command(index, PlayerCommands.SubmitUserPlaylists));
        }

        #endregion

        #region COMMANDS

        /// <summary>
        /// The command methods discard the string Command returns, so the player's reply is not
        /// inspected here.
        /// </summary>
        public void Play(int index)
        {
            Command(index, PlayerCommands.Play);
        }

        /// <summary>
        /// The reference is wrapped in a one-element object array, whereas Seek, PlayIndex and
        /// Volume pass their single value without an array.
        /// </summary>
        public void Play(int index, string reference)
        {
            Command(index, PlayerCommands.PlayByFileName, new object[] { reference });
        }

        public void Seek(int index, float position)
        {
            Command(index, PlayerCommands.Seek, position);
        }

        public void PlayIndex(int index, int trackIndex)
        {
            Command(index, PlayerCommands.PlayByIndex, trackIndex);
        }

        public void Pause(int index)
        {
            Command(index, PlayerCommands.Pause);
        }

        public void Next(int index)
        {
            Command(index, PlayerCommands.Next);
        }

        public void Previous(int index)
        {
            Command(index, PlayerCommands.Previous);
        }

        public void Volume(int index, int volume)
        {
            Command(index, PlayerCommands.Volume, volume);
        }

        public void Update(int index)
        {
            Command(index, PlayerCommands.CheckForUpdates);
        }

        public void LoadEventPlaylist(int index, string name, bool nowNext, bool shuffle)
        {
            Command(index, PlayerCommands.LoadPlaylist, new object[] { name, nowNext, shuffle });
        }

        /// <summary>
        /// This overload appends resumeType, resumePlaylistTime and repeat after the same first
        /// three elements, so the shorter overload's array is a prefix of this one.
        /// </summary>
        public void LoadEventPlaylist(int index, string name, bool nowNext, bool shuffle, ProfileResumeType resumeType, string resumePlaylistTime, bool repeat)
        {
            Command(index, PlayerCommands.LoadPlaylist, new object[] { name, nowNext, shuffle, resumeType, resumePlaylistTime, repeat });
        }

        /// <summary>
        /// Uses the same argument layout as LoadEventPlaylist but sends PlayUserPlaylist.
        /// </summary>
        public void LoadUserPlaylist(int index, string name, bool nowNext, bool shuffle)
        {
            Command(index, PlayerCommands.PlayUserPlaylist, new object[] { name, nowNext, shuffle });
        }

        public void LoadUserPlaylist(int index, string name, bool nowNext, bool shuffle, ProfileResumeType resumeType, string resumePlaylistTime, bool repeat)
        {
            Command(index, PlayerCommands.PlayUserPlaylist, new object[] { name, nowNext, shuffle, resumeType, resumePlaylistTime, repeat });
        }

        /// <summary>
        /// tracks is first serialized to a JSON array string and then passed before name as
        /// separate arguments, not inside an object array. For example, tracks {"a","b"} is sent as
        /// the text ["a","b"] followed by the playlist name.
        /// </summary>
        public void SavePlaylist(int index, string name, string[] tracks)
        {
            Command(index, PlayerCommands.SaveAppendPlaylist, JsonSerializer.Serialize(tracks), name);
        }

        public void DeletePlaylist(int index, string name)
        {
            Command(index, PlayerCommands.DeleteUserPlaylist, new object[] { name });
        }

        /// <summary>
        /// The caller chooses the command instead of it being fixed, and type is forwarded as its
        /// single argument.
        /// </summary>
        public void Shuffle(int index, PlayerCommands command, PlaylistSortType type)
        {
            Command(index, command, type);
        }

        public void ResumeTimeTable(int index)
        {
            Command(index, PlayerCommands.ReturnToTimeTable);
        }
        
        /// <summary>
        /// The array order (reference, enabled, favourite) differs from the parameter order
        /// (favourite, enabled). Reordering the array to match the signature would swap the two
        /// flags on the player.
        /// </summary>
        public void Rating(int index, string reference, bool favourite, bool enabled)
        {
            // The player reads the track, then enabled, then favourite.
            Command(index, PlayerCommands.RatingChange, new object[] { reference, enabled, favourite });
        }
        
        #endregion

        #region IMAGES

        /// <summary>
        /// Both artwork methods ignore index and send a GET whose route is fileName itself,
        /// returning the response text from Request.
        /// </summary>
        public string EventArtwork(int index, string fileName)
        {
            return Request("GET", fileName);
        }

        public string TrackArtwork(int index, string fileName)
        {
            return Request("GET", fileName);
        }

        #endregion

        #region CHANNEL SETTINGS AND LOGS

        /// <summary>
        /// Settings returns the parsed channel configuration, while SaveSettings takes an already
        /// serialized string and passes it on unchanged.
        /// </summary>
        public ChannelConfiguration Settings(int index)
        {
            return JsonSerializer.Deserialize<ChannelConfiguration>(Command(index, PlayerCommands.ChannelSettings));
        }

        public void SaveSettings(int index, string settings)
        { 
            Command(index, PlayerCommands.SaveChannelSettings, settings);
        }

        public List<LogData> Logs(int index)
        {
            return JsonSerializer.Deserialize<List<LogData>>(Command(index, PlayerCommands.SubmitPlayerLog));
        }


        #endregion

        /// <summary>
        /// Returns true only when the "test" GET leaves WebRequest.StatusCode at OK; any other
        /// status gives false. Request exceptions are not caught here, so they reach the caller.
        /// </summary>
        public bool Test()
        {
            try
            {
                var route = $"test"; 
                // The timeout is lowered to 10000 ms for this probe only.
                AppSettings.TimeoutInMilliSeconds = 10000;
                Request("GET", route);
                if (WebRequest.StatusCode == HttpStatusCode.OK)
                    return true;
                return false;
            }
            finally
            {
                // The finally block runs whether the request succeeded, returned a non-OK status
                // or threw, and always sets the timeout to a fixed 30000 ms.
                AppSettings.TimeoutInMilliSeconds = 30000;
            }
        }

        
    }
}
