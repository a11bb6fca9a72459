/*
 * Turns remote player commands into actions on the shared DownloadPlayer state and into reply
 * messages. Parse walks a list of PlayerCommand objects, logs each one, and hands it to Result
 * together with a single MessageBuilder, so every reply from a batch lands in the one Messages
 * list that Parse returns. Result switches on the command code. Query commands serialize channel,
 * downloader or settings state to JSON. Action commands forward to a channel through
 * RequestCommand, or to the settings, downloader or server objects, and a few raise the static
 * events declared at the end. Those events let the host application supply status, volume, restart
 * and settings-reload behaviour; with no subscriber, each raiser returns a default or does
 * nothing.
 */
using Torrino.Shared.Configuration;
using Torrino.Shared.Database;
using Torrino.Shared.Device;
using Torrino.Shared.Downloader;
using Torrino.Shared.Drawing;
using Torrino.Shared.Logging;
using Torrino.Shared.Player.Trigger;
using Torrino.Shared.Server;
using Torrino.Shared.Video;
using Torrino.Shared.Web;
using Torrino.Shared.Web.Clients;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;


namespace Torrino.Shared.Player.App
{
    /// <summary>
    /// Holds no state of its own: everything it reads or changes lives on DownloadPlayer, LogWriter
    /// and the event subscribers. Every event here is raised with a null sender, so handlers must
    /// rely on the event arguments rather than on the sender.
    /// </summary>
    public static class PlayerEventHandler
    {
        #region >>--------  Constant/Static Variables  --------<<

        /// <summary>
        /// Passed as the last argument of every LogWriter.GetMessages call in Result's log cases,
        /// so all six log queries ask for the same amount.
        /// </summary>
        private const int DefaultLogLines = 1024;

        #endregion

        #region >>--------  GENERAL METHODS  --------<<


        #endregion

        #region >>--------  CHANNEL COMMANDS  --------<<

        #endregion

        #region >>--------  SYSTEM COMMANDS  --------<<

        #endregion

        #region >>--------  RESULT  --------<<

        /// <summary>
        /// Handles commands in list order and returns their replies as one flat list, so each
        /// command's replies follow those of the commands before it. Result catches its own
        /// failures, which means one bad command adds an Error message and the loop goes on to the
        /// next. The catch here only sees failures outside Result, such as a null list or a log
        /// write that throws. It then adds an Error message on channel 0 and returns whatever was
        /// gathered up to that point. The bool that Result returns is ignored.
        /// </summary>
        public static List<PlayerMessage> Parse(List<PlayerCommand> result)
        {
            // One builder serves the whole batch and is passed by ref into Result, so every case
            // appends to the same message list.
            var sb = new MessageBuilder();
            try
            {
                foreach (var pc in result)
                {
                    LogWriter.WriteLine(pc.ChNo, $"Command: {pc}", LogMode.Debug, SourceThread.System);
                    // ChNo becomes channelIndex, which tags the replies. Most cases in Result
                    // choose the channel to act on from request.Channel instead, so replies can be
                    // tagged with a different number from the channel that was acted on.
                    Result(pc.ChNo, pc, ref sb);
                }
            }
            catch (Exception ex)
            {
                sb.Add(0, PlayerMessages.Error, 
                   $"Error Executing MessageParser {result} {ex.Message}");

            }

            return sb.Messages;

        }

        /// <summary>
        /// Runs one command and appends its replies to message. Returns true when the switch
        /// completes and false when any step throws. A typical reply is an optional CommandId
        /// message followed by one CommandExecuted message, which holds either JSON state or the
        /// acknowledgement text Convert.ToString(request.Command). Cases that find a null
        /// collection stop after the CommandId alone, and unknown codes get NotImplemented.
        /// Messages added before an exception are kept, so a failing command leaves its earlier
        /// replies followed by an Error.
        /// </summary>
        public static bool Result(int channelIndex, PlayerCommand request, ref MessageBuilder message)
        {
            try
            {
                // The id is echoed only when it is non-zero and the code is not LicenceStatus. For
                // example, Id 7 with code Play gives CommandId "7" followed by the Play
                // acknowledgement, while Id 0 gives only the acknowledgement.
                if (request.Code != PlayerCommands.LicenceStatus && request.Id != 0)
                    message.Add(channelIndex, PlayerMessages.CommandId, request.Id.ToString());

                switch (request.Code)
                {
                    // Accepted silently: no CommandId and no reply are produced.
                    case PlayerCommands.LicenceStatus:
                        break;

                    case PlayerCommands.UpdateSoftware:
                        // The acknowledgement is added only after UpdateSoftware returns. If the
                        // call throws, the reply becomes an Error instead.
                        DownloadPlayer.UpdateSoftware();
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, Convert.ToString(request.Command));
                        break;

                    case PlayerCommands.GetTelemetry:
                    {
                        // Telemetry and the rules cases below index Channels by channelIndex, not
                        // by request.Channel, and serialize the object as stored.
                        var telemetry = DownloadPlayer.Channels[channelIndex].Telemetry;
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, JsonSerializer.Serialize(telemetry));
                        break;
                    }

                    case PlayerCommands.GetPlayRules:
                    {
                        var rules = DownloadPlayer.Channels[channelIndex].Rules;
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, JsonSerializer.Serialize(rules));
                        break;
                    }

                    case PlayerCommands.GetRuleByFileName:
                    {
                        var rule = "";
                        // The lookup key drops any folder and extension, so "media/promo.mp4"
                        // looks up "promo". Reading Value[0] throws on an empty Value list, which
                        // sends control to the catch.
                        var assetName = Path.GetFileNameWithoutExtension(request.Value[0]);
                        if (DownloadPlayer.Channels[channelIndex].Rules.Assets.ContainsKey(assetName))
                            rule = DownloadPlayer.Channels[channelIndex].Rules.Assets[assetName];
                        // An asset with no rule still gets a reply, carrying the empty string set
                        // above.
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, rule);
                        break;
                    }

                    case PlayerCommands.GetEvalRuleByFileName:
                    {
                        var assetName = Path.GetFileNameWithoutExtension(request.Value[0]);
                        // A new engine is built on every request. It evaluates the asset against
                        // the channel's current rules and telemetry, and the text it returns
                        // through the out parameter becomes the reply unchanged.
                        IRuleEngine engine = new RuleEngine();
                        var telemetry = DownloadPlayer.Channels[channelIndex].Telemetry;
                        var rules = DownloadPlayer.Channels[channelIndex].Rules;
                        engine.Evaluate(assetName, rules, telemetry, out string evaluation);
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, evaluation);
                        break;
                    }

                    case PlayerCommands.GetMediaState:
                    {
                        // Only Item is read from these args; they wrap the channel's NowPlaying
                        // item so the fields below come from it.
                        var args = new PlayItemEventArgs(DownloadPlayer.Channels[channelIndex].NowPlaying) { Index = channelIndex };
                        var state = new MediaPlayerState
                        {
                            State = DownloadPlayer.Channels[channelIndex].CurrentState,
                            Position = (int)args.Item.PositionInSeconds,
                            Duration = args.Item.DurationInSeconds,
                            Progress = args.Item.Progress,
                            FileName = args.Item.FileName
                        };
                        // Unlike the other queries, this state is wrapped in a Payload tagged
                        // PlaybackState before serialization.
                        var payload = new Payload { Id = PayloadType.PlaybackState, Value = state };
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, JsonSerializer.Serialize(payload));
                        break;
                    }

                    case PlayerCommands.PlayUrl:
                    {
                        var url = "";
                        // Data is taken first and a non-empty Value[0] then overrides it. With
                        // Data "x" and Value[0] "y", "y" is played. Value[0] is read even when
                        // Data is set, so an empty Value list throws. When both are empty, an
                        // empty string is sent.
                        if (!string.IsNullOrEmpty(request.Data))
                            url = request.Data;
                        if (!string.IsNullOrEmpty(request.Value[0]))
                            url = request.Value[0];
                        DownloadPlayer.Channels[request.Channel].RequestCommand(PlayerCommands.PlayUrl, new object[] { url });
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, Convert.ToString(request.Command));
                        break;
                    }

                    case PlayerCommands.StreamUrlNow:
                        // StreamUrlNow, StreamOnHour, ResumeTimeTableOnHour and
                        // ReloadChannelSettingsFromDisk all forward the same code with no
                        // arguments to the addressed channel and then acknowledge.
                        DownloadPlayer.Channels[request.Channel].RequestCommand(PlayerCommands.StreamUrlNow, Array.Empty<object>());
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, Convert.ToString(request.Command));
                        break;

                    case PlayerCommands.StreamOnHour:
                        DownloadPlayer.Channels[request.Channel].RequestCommand(PlayerCommands.StreamOnHour, Array.Empty<object>());
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, Convert.ToString(request.Command));
                        break;

                    case PlayerCommands.ResumeTimeTableOnHour:
                        DownloadPlayer.Channels[request.Channel].RequestCommand(PlayerCommands.ResumeTimeTableOnHour, Array.Empty<object>());
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, Convert.ToString(request.Command));
                        break;

                    case PlayerCommands.ReloadChannelSettingsFromDisk:
                        DownloadPlayer.Channels[request.Channel].RequestCommand(PlayerCommands.ReloadChannelSettingsFromDisk, Array.Empty<object>());
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, Convert.ToString(request.Command));
                        break;

                    case PlayerCommands.ReloadDownloadSettingsFromDisk:
                        // Downloader and general settings are shared by all channels, so they are
                        // reloaded directly through Read rather than through a channel command.
                        DownloadPlayer.DownloaderSettings.Read();
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, Convert.ToString(request.Command));
                        break;

                    case PlayerCommands.ReloadGeneralSettingsFromDisk:
                        DownloadPlayer.GeneralSettings.Read();
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, Convert.ToString(request.Command));
                        break;

                    case PlayerCommands.SyncStatus:
                        // Only asks the server object for a check-in. The acknowledgement does not
                        // wait for any result from it.
                        DownloadPlayer.Server.RequestCheckIn();
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, Convert.ToString(request.Command));
                        break;

                    case PlayerCommands.History:
                    {
                        // When History is null, the case ends without a reply, so the caller sees
                        // only the CommandId. Library, visuals and the other null-checked lists
                        // below follow the same rule.
                        if (DownloadPlayer.Channels[request.Channel].History == null)
                            break;
                        // Each item is reduced to its BaseItem before serialization, and the same
                        // projection is used by every playlist-style query below.
                        var history = DownloadPlayer.Channels[request.Channel].History.ConvertAll(input => input.BaseItem());
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, JsonSerializer.Serialize(history));
                        break;
                    }

                    // Both codes only report the channel's download list, serialized as stored
                    // without the BaseItem projection.
                    case PlayerCommands.Downloads:
                    case PlayerCommands.SubmitDownloadPlaylist:
                    {
                        if (DownloadPlayer.Channels[request.Channel].Downloads == null)
                            break;
                        var downloads = DownloadPlayer.Channels[request.Channel].Downloads;
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, JsonSerializer.Serialize(downloads));
                        break;
                    }

                    case PlayerCommands.Library:
                    {
                        if (DownloadPlayer.Channels[request.Channel].Library == null)
                            break;
                        var library = DownloadPlayer.Channels[request.Channel].Library.ConvertAll(input => input.BaseItem());
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, JsonSerializer.Serialize(library));
                        break;
                    }

                    case PlayerCommands.UserDisabled:
                    {
                        if (DownloadPlayer.Channels[request.Channel].Disabled == null)
                            break;
                        // Disabled and Favorites are serialized as stored, without conversion.
                        var disabled = DownloadPlayer.Channels[request.Channel].Disabled;
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, JsonSerializer.Serialize(disabled));
                        break;
                    }

                    case PlayerCommands.UserFavourites:
                    {
                        if (DownloadPlayer.Channels[request.Channel].Favorites == null)
                            break;
                        var favourites = DownloadPlayer.Channels[request.Channel].Favorites;
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, JsonSerializer.Serialize(favourites));
                        break;
                    }

                    case PlayerCommands.PlayAdvertByName:
                        // The advert name is passed as the raw string from Value[0].
                        DownloadPlayer.Channels[request.Channel].RequestCommand(PlayerCommands.PlayAdvertByName, new object[] { request.Value[0] });
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, Convert.ToString(request.Command));
                        break;

                    case PlayerCommands.PlayUserPlaylist:
                    case PlayerCommands.LoadUserPlaylist:
                        // The argument shape depends on the number of values. With 1, the name is
                        // sent with the defaults false and true. With 3, all three strings are
                        // passed as received. With 6, all six are passed. Any other count sends
                        // nothing but is still acknowledged. Both codes reach the channel as
                        // PlayUserPlaylist.
                        if (request.Value.Count == 1)
                            DownloadPlayer.Channels[request.Channel].RequestCommand(PlayerCommands.PlayUserPlaylist,
                                new object[] { request.Value[0], false, true });
                        if (request.Value.Count == 3)
                            DownloadPlayer.Channels[request.Channel].RequestCommand(PlayerCommands.PlayUserPlaylist,
                                new object[] { request.Value[0], request.Value[1], request.Value[2] });
                        else if (request.Value.Count == 6)
                            DownloadPlayer.Channels[request.Channel].RequestCommand(PlayerCommands.PlayUserPlaylist,
                                new object[] { request.Value[0], request.Value[1], request.Value[2], request.Value[3], request.Value[4], request.Value[5] });
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, Convert.ToString(request.Command));
                        break;

                    case PlayerCommands.PlayUserPlaylistNext:
                        // Next and Now differ only in the second argument, false here and true
                        // below. Convert.ToBoolean accepts only "True" or "False", ignoring case,
                        // so any other Value[1] throws after the CommandId has been added.
                        DownloadPlayer.Channels[request.Channel].RequestCommand(PlayerCommands.PlayUserPlaylist,
                            new object[] { request.Value[0], false, Convert.ToBoolean(request.Value[1]) });
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, Convert.ToString(request.Command));
                        break;

                    case PlayerCommands.PlayUserPlaylistNow:
                        DownloadPlayer.Channels[request.Channel].RequestCommand(PlayerCommands.PlayUserPlaylist,
                            new object[] { request.Value[0], true, Convert.ToBoolean(request.Value[1]) });
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, Convert.ToString(request.Command));
                        break;

                    case PlayerCommands.Shuffle:
                        // The three shuffle variants take no arguments and are forwarded under
                        // their own codes.
                        DownloadPlayer.Channels[request.Channel].RequestCommand(PlayerCommands.Shuffle, Array.Empty<object>());
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, Convert.ToString(request.Command));
                        break;

                    case PlayerCommands.ShuffleFeatureArtist:
                        DownloadPlayer.Channels[request.Channel].RequestCommand(PlayerCommands.ShuffleFeatureArtist, Array.Empty<object>());
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, Convert.ToString(request.Command));
                        break;

                    case PlayerCommands.ShuffleBpm:
                        DownloadPlayer.Channels[request.Channel].RequestCommand(PlayerCommands.ShuffleBpm, Array.Empty<object>());
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, Convert.ToString(request.Command));
                        break;

                    case PlayerCommands.Rating:
                    case PlayerCommands.RatingChange:
                        // The acknowledgement comes before the forward here, so if either boolean
                        // parse or RequestCommand throws, the replies hold both CommandExecuted
                        // and Error. Rating and RatingChange both reach the channel as
                        // RatingChange.
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, Convert.ToString(request.Command));
                        DownloadPlayer.Channels[request.Channel].RequestCommand(PlayerCommands.RatingChange,
                            new object[] { request.Value[0], Convert.ToBoolean(request.Value[1]), Convert.ToBoolean(request.Value[2]) });
                        break;

                    case PlayerCommands.Volume:
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, Convert.ToString(request.Command));
                        // Value[0] is parsed as an integer ("75" becomes 75) and passed on. The
                        // volume returned by the handlers is discarded, and a non-numeric value
                        // throws after the acknowledgement has been added.
                        OnMasterVolumeChange(request.Channel, Convert.ToInt32(request.Value[0]));
                        break;

                    case PlayerCommands.SubmitAdvertPlaylist:
                    case PlayerCommands.Adverts:
                    {
                        // The untimed and timed advert lists are merged; either one may be null
                        // and is then skipped.
                        var adverts = new List<PlayItem>();
                        if (DownloadPlayer.Channels[request.Channel].Adverts != null)
                            adverts.AddRange(DownloadPlayer.Channels[request.Channel].Adverts);
                        if (DownloadPlayer.Channels[request.Channel].AdvertsTimed != null)
                            adverts.AddRange(DownloadPlayer.Channels[request.Channel].AdvertsTimed);
                        // OrderBy is a stable ascending sort. Play times 300, 60 and 60 come out
                        // as 60, 60, 300, and tied items keep their merge order, with untimed
                        // adverts before timed ones.
                        adverts = adverts.OrderBy(x => x.PlayTimeInSeconds).ToList();
                        message.Add(channelIndex, PlayerMessages.CommandExecuted,
                            JsonSerializer.Serialize(adverts.ConvertAll(input => input.BaseItem())));
                        // The sorted list is a new list built by ToList, so clearing it leaves the
                        // channel's own advert lists untouched.
                        adverts.Clear();
                        break;
                    }

                    case PlayerCommands.PrimaryVisuals:
                    {
                        if (DownloadPlayer.Channels[request.Channel].PrimaryVisuals == null)
                            break;
                        var visuals = DownloadPlayer.Channels[request.Channel].PrimaryVisuals.ConvertAll(input => input.BaseItem());
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, JsonSerializer.Serialize(visuals));
                        break;
                    }

                    case PlayerCommands.SecondaryVisuals:
                    {
                        if (DownloadPlayer.Channels[request.Channel].SecondaryVisuals == null)
                            break;
                        var visuals = DownloadPlayer.Channels[request.Channel].SecondaryVisuals.ConvertAll(input => input.BaseItem());
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, JsonSerializer.Serialize(visuals));
                        break;
                    }

                    case PlayerCommands.DistinctAdvert:
                    {
                        if (DownloadPlayer.Channels[request.Channel].DistinctAdverts == null)
                            break;
                        // Distinct adverts are read through their Items collection before
                        // projection.
                        var adverts = DownloadPlayer.Channels[request.Channel].DistinctAdverts.Items.ConvertAll(input => input.BaseItem());
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, JsonSerializer.Serialize(adverts));
                        break;
                    }

                    case PlayerCommands.SubmitPlayList:
                    case PlayerCommands.SubmitCurrentPlaylist:
                    case PlayerCommands.Playlist:
                    {
                        // The three playlist codes share one reply. PlayListItems is not
                        // null-checked, so a null list throws and produces an Error.
                        var playlist = DownloadPlayer.Channels[request.Channel].PlayListItems.ConvertAll(input => input.BaseItem());
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, JsonSerializer.Serialize(playlist));
                        break;
                    }

                    case PlayerCommands.Discover:
                    case PlayerCommands.SubmitDiscoverPlaylist:
                    {
                        // Discover reports the jukebox request queue through its Items collection.
                        var requests = DownloadPlayer.Channels[request.Channel].Jukebox.Requests.Items.ConvertAll(input => input.BaseItem());
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, JsonSerializer.Serialize(requests));
                        break;
                    }

                    case PlayerCommands.DiscoverClear:
                        // An empty array is passed, the same as Array.Empty, for the parameterless
                        // discover commands.
                        DownloadPlayer.Channels[request.Channel].RequestCommand(PlayerCommands.DiscoverClear, new object[0]);
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, Convert.ToString(request.Command));
                        break;

                    case PlayerCommands.DiscoverRemoveItem:
                        DownloadPlayer.Channels[request.Channel].RequestCommand(PlayerCommands.DiscoverRemoveItem, new object[] { request.Value[0] });
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, Convert.ToString(request.Command));
                        break;

                    case PlayerCommands.DiscoverReorderItem:
                        // The item and its new position are passed as the strings received, with
                        // no parsing here.
                        DownloadPlayer.Channels[request.Channel].RequestCommand(PlayerCommands.DiscoverReorderItem, new object[] { request.Value[0], request.Value[1] });
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, Convert.ToString(request.Command));
                        break;

                    case PlayerCommands.DiscoverPause:
                        DownloadPlayer.Channels[request.Channel].RequestCommand(PlayerCommands.DiscoverPause, new object[0]);
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, Convert.ToString(request.Command));
                        break;

                    case PlayerCommands.DiscoverResume:
                        DownloadPlayer.Channels[request.Channel].RequestCommand(PlayerCommands.DiscoverResume, new object[0]);
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, Convert.ToString(request.Command));
                        break;

                    case PlayerCommands.SubmitArtwork:
                    {
                        // The artwork is searched under ArtworkPath by Value[0], and the result is
                        // added even when it is empty.
                        var artwork = MusicArtwork.FindLocalImageUriToInt64(DownloadPlayer.GeneralSettings.ArtworkPath, request.Value[0], "", false);
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, artwork);
                        break;
                    }

                    case PlayerCommands.SubmitEventArtwork:
                    {
                        // Event artwork is searched in a per-channel folder, PlaylistPath joined
                        // with the channel number, so channel 2 looks under PlaylistPath/2. A miss
                        // adds nothing, which leaves only the CommandId.
                        var artwork = MusicArtwork.FindLocalImageUriToInt64(
                            Path.Combine(DownloadPlayer.GeneralSettings.PlaylistPath, request.Channel.ToString()), request.Value[0], "", false);
                        if (!string.IsNullOrEmpty(artwork))
                            message.Add(channelIndex, PlayerMessages.CommandExecuted, artwork);
                        break;
                    }

                    case PlayerCommands.Channels:
                    case PlayerCommands.RemoteChannels:
                        // Both codes report RemoteServer.PlayerInformation. Without a remote
                        // server, no reply is added.
                        if (DownloadPlayer.RemoteServer == null)
                            break;
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, JsonSerializer.Serialize(DownloadPlayer.RemoteServer.PlayerInformation));
                        break;

                    case PlayerCommands.NowPlaying:
                    {
                        // NowPlaying is dereferenced without a null check, so a channel with
                        // nothing loaded throws into the catch.
                        var nowPlaying = DownloadPlayer.Channels[request.Channel].NowPlaying.BaseItem();
                        var json = JsonSerializer.Serialize(nowPlaying);
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, json);
                        break;
                    }

                    case PlayerCommands.PrimaryVisual:
                    {
                        // Primary and secondary visuals now playing are serialized as stored, with
                        // no BaseItem projection.
                        var json = JsonSerializer.Serialize(DownloadPlayer.Channels[request.Channel].PrimaryVisualNowPlaying);
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, json);
                        break;
                    }

                    case PlayerCommands.SecondaryVisual:
                    {
                        var json = JsonSerializer.Serialize(DownloadPlayer.Channels[request.Channel].SecondaryVisualNowPlaying);
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, json);
                        break;
                    }

                    case PlayerCommands.Status:
                    {
                        var status = DownloadPlayer.Channels[request.Channel].Status();
                        var json = JsonSerializer.Serialize(status);
                        // The extra fourth argument tags the reply with its command code, as
                        // Summary and Zones also do.
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, json, PlayerCommands.Status);
                        break;
                    }

                    // Covers every channel regardless of channelIndex. Each status is given that
                    // channel's settings before being added to the list.
                    case PlayerCommands.Summary:
                    {
                        var summary = new List<ChannelStatus>();
                        foreach (var channel in DownloadPlayer.Channels)
                        {
                            // Null channel slots are skipped, so the list can be shorter than the
                            // channel array.
                            if (channel == null)
                                continue;
                            var status = channel.Status();
                            status.Settings = channel.Settings.GetChannelSettings();
                            summary.Add(status);
                        }
                        var json = JsonSerializer.Serialize(summary);
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, json, PlayerCommands.Summary);
                        break;
                    }

                    case PlayerCommands.Zones:
                    {
                        var zones = new List<string>();
                        foreach (var channel in DownloadPlayer.Channels)
                        {
                            if (channel == null)
                                continue;
                            // Zone names are listed in channel-array order, with null slots
                            // skipped.
                            zones.Add(channel.Settings.ZoneName);
                        }
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, JsonSerializer.Serialize(zones), PlayerCommands.Zones);
                        break;
                    }

                    case PlayerCommands.Sleep:
                    {
                        // The call blocks the thread running Result for one second per unit: "5"
                        // gives five 1000 ms sleeps. Zero or a negative value skips the loop.
                        // Later commands in the same Parse batch wait too, and the acknowledgement
                        // comes after the wait.
                        var seconds = Convert.ToInt32(request.Value[0]);
                        for (var i = 0; i < seconds; i++)
                            Thread.Sleep(1000);
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, Convert.ToString(request.Command));
                        break;
                    }

                    case PlayerCommands.DeleteFilename:
                    {
                        // Path.Combine returns the second argument unchanged when it is rooted. A
                        // relative Value[0] therefore resolves under ApplicationPath, and an
                        // absolute one is used as given.
                        var fileName = Path.Combine(DownloadPlayer.GeneralSettings.ApplicationPath, request.Value[0]);
                        FileSystem.DeleteFile(fileName);
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, Convert.ToString(request.Command));
                        break;
                    }

                    case PlayerCommands.DeleteFolder:
                    {
                        var recursive = false;
                        // Deletion is recursive only when exactly two values arrive and the second
                        // parses as true; a single value deletes non-recursively.
                        if (request.Value.Count == 2)
                            recursive = Convert.ToBoolean(request.Value[1]);
                        var folder = Path.Combine(DownloadPlayer.GeneralSettings.ApplicationPath, request.Value[0]);
                        FileSystem.DeleteDirectory(folder, recursive);
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, Convert.ToString(request.Command));
                        break;
                    }

                    case PlayerCommands.Next:
                        DownloadPlayer.Channels[request.Channel].RequestCommand(PlayerCommands.Next, Array.Empty<object>());
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, Convert.ToString(request.Command));
                        // After the transport command is forwarded and acknowledged, StatusEvent
                        // is raised for the same channel. The string it returns is discarded.
                        OnPlayerStatus(request.Channel);
                        break;

                    case PlayerCommands.Play:
                        DownloadPlayer.Channels[request.Channel].RequestCommand(PlayerCommands.Play, Array.Empty<object>());
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, Convert.ToString(request.Command));
                        OnPlayerStatus(request.Channel);
                        break;

                    case PlayerCommands.Pause:
                        DownloadPlayer.Channels[request.Channel].RequestCommand(PlayerCommands.Pause, Array.Empty<object>());
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, Convert.ToString(request.Command));
                        OnPlayerStatus(request.Channel);
                        break;

                    case PlayerCommands.ReloadTicker:
                        // The ticker reload is forwarded to the channel with no arguments.
                        DownloadPlayer.Channels[request.Channel].RequestCommand(PlayerCommands.ReloadTicker, Array.Empty<object>());
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, Convert.ToString(request.Command));
                        break;

                    case PlayerCommands.PlayPlaylistNow:
                    case PlayerCommands.PlayPlaylistNext:
                    case PlayerCommands.LoadPlaylist:
                    {
                        // The profile is built before the count checks, so an empty Value list
                        // throws here. Events-type profiles are used, and all three codes reach
                        // the channel as LoadPlaylist.
                        var profile = new ProfileItem { PlaylistName = request.Value[0], PlaylistTypeId = ProfileType.Events };
                        // The layout matches the user-playlist case, with RemoteUser inserted
                        // fourth. With 1 value the flags default to false and true. With 3,
                        // Value[1] and Value[2] are passed as strings. With 6, Value[3] to
                        // Value[5] follow RemoteUser. Any other count sends nothing but is still
                        // acknowledged.
                        if (request.Value.Count == 1)
                            DownloadPlayer.Channels[request.Channel].RequestCommand(PlayerCommands.LoadPlaylist,
                                new object[] { profile, false, true, PlayerUser.RemoteUser });
                        if (request.Value.Count == 3)
                            DownloadPlayer.Channels[request.Channel].RequestCommand(PlayerCommands.LoadPlaylist,
                                new object[] { profile, request.Value[1], request.Value[2], PlayerUser.RemoteUser });
                        else if (request.Value.Count == 6)
                            DownloadPlayer.Channels[request.Channel].RequestCommand(PlayerCommands.LoadPlaylist,
                                new object[] { profile, request.Value[1], request.Value[2], PlayerUser.RemoteUser, request.Value[3], request.Value[4], request.Value[5] });
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, Convert.ToString(request.Command));
                        break;
                    }

                    case PlayerCommands.SetEnergy:
                        // The energy value takes the same argument shapes as LoadPlaylist, with
                        // Value[0] in place of a profile.
                        if (request.Value.Count == 1)
                            DownloadPlayer.Channels[request.Channel].RequestCommand(PlayerCommands.SetEnergy,
                                new object[] { request.Value[0], false, true, PlayerUser.RemoteUser });
                        if (request.Value.Count == 3)
                            DownloadPlayer.Channels[request.Channel].RequestCommand(PlayerCommands.SetEnergy,
                                new object[] { request.Value[0], request.Value[1], request.Value[2], PlayerUser.RemoteUser });
                        else if (request.Value.Count == 6)
                            DownloadPlayer.Channels[request.Channel].RequestCommand(PlayerCommands.SetEnergy,
                                new object[] { request.Value[0], request.Value[1], request.Value[2], PlayerUser.RemoteUser, request.Value[3], request.Value[4], request.Value[5] });
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, Convert.ToString(request.Command));
                        break;

                    case PlayerCommands.GetEnergyMap:
                    {
                        // The energy map is serialized as stored.
                        var energyMap = DownloadPlayer.Channels[request.Channel].EnergyMap;
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, JsonSerializer.Serialize(energyMap));
                        break;
                    }

                    case PlayerCommands.PlayProfileNow:
                    case PlayerCommands.PlayProfileNext:
                    {
                        // Music profiles always pass true as the third flag. The second flag is
                        // true only for PlayProfileNow, so PlayProfileNext sends false.
                        var profile = new ProfileItem { PlaylistName = request.Value[0], PlaylistTypeId = ProfileType.Music };
                        DownloadPlayer.Channels[request.Channel].RequestCommand(PlayerCommands.LoadPlaylist,
                            new object[] { profile, request.Code == PlayerCommands.PlayProfileNow, true, PlayerUser.RemoteUser });
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, Convert.ToString(request.Command));
                        break;
                    }

                    case PlayerCommands.Seek:
                        // Seek, PlayByIndex, PlayByFileName, QueueByFileName and PlayNextByIndex
                        // all forward Value[0] as the raw string, leaving parsing to the channel.
                        DownloadPlayer.Channels[request.Channel].RequestCommand(PlayerCommands.Seek, new object[] { request.Value[0] });
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, Convert.ToString(request.Command));
                        break;

                    case PlayerCommands.PlayByIndex:
                        DownloadPlayer.Channels[request.Channel].RequestCommand(PlayerCommands.PlayByIndex, new object[] { request.Value[0] });
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, Convert.ToString(request.Command));
                        break;

                    case PlayerCommands.PlayByFileName:
                        DownloadPlayer.Channels[request.Channel].RequestCommand(PlayerCommands.PlayByFileName, new object[] { request.Value[0] });
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, Convert.ToString(request.Command));
                        break;

                    case PlayerCommands.QueueByFileName:
                        DownloadPlayer.Channels[request.Channel].RequestCommand(PlayerCommands.QueueByFileName, new object[] { request.Value[0] });
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, Convert.ToString(request.Command));
                        break;

                    case PlayerCommands.PlayNextByIndex:
                        DownloadPlayer.Channels[request.Channel].RequestCommand(PlayerCommands.PlayNextByIndex, new object[] { request.Value[0] });
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, Convert.ToString(request.Command));
                        break;

                    case PlayerCommands.Previous:
                        DownloadPlayer.Channels[request.Channel].RequestCommand(PlayerCommands.Previous, Array.Empty<object>());
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, Convert.ToString(request.Command));
                        OnPlayerStatus(request.Channel);
                        break;

                    case PlayerCommands.ReloadPlayerSettings:
                        // Raises ReloadSettingsEvent. With no subscriber nothing reloads, but the
                        // command is still acknowledged.
                        OnReloadSettings();
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, Convert.ToString(request.Command));
                        break;

                    case PlayerCommands.RestartOperatingSystem:
                        // Raises the restart event with shutdown false. The acknowledgement is
                        // added only if the handler returns.
                        OnOperatingSystemRestart(false);
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, Convert.ToString(request.Command));
                        break;

                    case PlayerCommands.ResumeTimetable:
                    case PlayerCommands.ReturnToTimeTable:
                        // Both codes reach the channel as ReturnToTimeTable.
                        DownloadPlayer.Channels[request.Channel].RequestCommand(PlayerCommands.ReturnToTimeTable, Array.Empty<object>());
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, Convert.ToString(request.Command));
                        break;

                    case PlayerCommands.RestartDownloaderThread:
                    case PlayerCommands.StartDownloaderThread:
                    case PlayerCommands.StartDownloader:
                        // All three codes ask the shared downloader to restart for
                        // request.Channel.
                        DownloadPlayer.Downloader.RequestRestart(request.Channel);
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, Convert.ToString(request.Command));
                        break;

                    case PlayerCommands.DownloadUpdatesNow:
                    case PlayerCommands.Update:
                    case PlayerCommands.CheckForUpdates:
                        // All three update codes become CheckForUpdates on the addressed channel.
                        DownloadPlayer.Channels[request.Channel].RequestCommand(PlayerCommands.CheckForUpdates, Array.Empty<object>());
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, Convert.ToString(request.Command));
                        break;

                    case PlayerCommands.SubmitLicenceLog:
                        // Only sets the server's flag; no log is gathered or sent from here.
                        DownloadPlayer.Server.LogSubmitRequest = true;
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, Convert.ToString(request.Command));
                        break;

                    case PlayerCommands.SubmitUserPlaylists:
                    case PlayerCommands.UserPlaylists:
                    {
                        // User playlists are listed with deleted ones left out, through
                        // UserListsLessDeleted.
                        var playlists = DownloadPlayer.Channels[request.Channel].UserListsLessDeleted.ConvertAll(input => input.BaseItem());
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, JsonSerializer.Serialize(playlists));
                        break;
                    }

                    case PlayerCommands.Styles:
                    {
                        // Styles, BPMs and eras are serialized as stored on the channel.
                        var styles = DownloadPlayer.Channels[request.Channel].Styles;
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, JsonSerializer.Serialize(styles));
                        break;
                    }

                    case PlayerCommands.Bpms:
                    {
                        var bpms = DownloadPlayer.Channels[request.Channel].BpMs;
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, JsonSerializer.Serialize(bpms));
                        break;
                    }

                    case PlayerCommands.Eras:
                    {
                        var eras = DownloadPlayer.Channels[request.Channel].Eras;
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, JsonSerializer.Serialize(eras));
                        break;
                    }

                    case PlayerCommands.CreateUserPlaylist:
                        // The new playlist name is forwarded as the raw Value[0] string.
                        DownloadPlayer.Channels[request.Channel].RequestCommand(PlayerCommands.CreateUserPlaylist, new object[] { request.Value[0] });
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, Convert.ToString(request.Command));
                        break;

                    case PlayerCommands.SaveUserPlaylist:
                    case PlayerCommands.SaveAppendPlaylist:
                        // Both codes reach the channel as SaveAppendPlaylist. Value[0] names the
                        // playlist, and Data must hold a JSON array of strings such as
                        // ["a.mp3","b.mp3"]. Data that will not deserialize throws into the catch.
                        DownloadPlayer.Channels[request.Channel].RequestCommand(PlayerCommands.SaveAppendPlaylist,
                            new object[] { request.Value[0], JsonSerializer.Deserialize<string[]>(request.Data) });
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, Convert.ToString(request.Command));
                        break;

                    case PlayerCommands.SaveChannelSettings:
                    {
                        // The deserialized settings object is handed to the channel, which applies
                        // it.
                        var channelSettings = JsonSerializer.Deserialize<ChannelSettings>(request.Data);
                        DownloadPlayer.Channels[request.Channel].RequestCommand(PlayerCommands.SaveChannelSettings, new object[] { channelSettings });
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, Convert.ToString(request.Command));
                        break;
                    }

                    case PlayerCommands.GetDownloadUrls:
                        // Reports the endpoint networks serialized as stored.
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, JsonSerializer.Serialize(EndPoints.Networks));
                        break;

                    case PlayerCommands.SaveDownloaderSettings:
                    {
                        var downloadConfiguration = JsonSerializer.Deserialize<DownloadConfiguration>(request.Data);
                        // The downloader and general settings are updated in place from the JSON
                        // in Data, with no channel involved.
                        DownloadPlayer.DownloaderSettings.Update(downloadConfiguration);
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, Convert.ToString(request.Command));
                        break;
                    }

                    case PlayerCommands.SaveGeneralSettings:
                    {
                        var generalConfiguration = JsonSerializer.Deserialize<GeneralConfiguration>(request.Data);
                        DownloadPlayer.GeneralSettings.Update(generalConfiguration);
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, Convert.ToString(request.Command));
                        break;
                    }

                    case PlayerCommands.DeleteUserPlaylist:
                        DownloadPlayer.Channels[request.Channel].RequestCommand(PlayerCommands.DeleteUserPlaylist, new object[] { request.Value[0] });
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, Convert.ToString(request.Command));
                        break;

                    case PlayerCommands.AllPlaylists:
                    {
                        var channel = DownloadPlayer.Channels[request.Channel];
                        // The reply concatenates three lists in a fixed order: current timetable
                        // items, then user events, then undeleted user playlists.
                        var playlists = channel.MusicTimeTable.CurrentTimeTable.Items.ConvertAll(input => input.BaseItem());
                        playlists.AddRange(channel.UserEvents.ConvertAll(input => input.BaseItem()));
                        playlists.AddRange(channel.UserListsLessDeleted.ConvertAll(input => input.BaseItem()));
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, JsonSerializer.Serialize(playlists));
                        break;
                    }

                    case PlayerCommands.SubmitTimeSlots:
                    case PlayerCommands.TimeSlots:
                    {
                        // Only the current timetable's items are reported here.
                        var timeSlots = DownloadPlayer.Channels[request.Channel].MusicTimeTable.CurrentTimeTable.Items.ConvertAll(input => input.BaseItem());
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, JsonSerializer.Serialize(timeSlots));
                        break;
                    }

                    case PlayerCommands.TimeSlotsForDay:
                    {
                        // DateTime.Parse uses the current culture. Text it cannot parse throws a
                        // FormatException, which becomes an Error.
                        var day = DateTime.Parse(request.Value[0]);
                        var timeSlots = DownloadPlayer.Channels[request.Channel].GetTimeSlotForDay(day).ConvertAll(input => input.BaseItem());
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, JsonSerializer.Serialize(timeSlots));
                        break;
                    }

                    case PlayerCommands.SubmitEvents:
                    case PlayerCommands.Events:
                    {
                        // User events are projected to BaseItem before serialization.
                        var events = DownloadPlayer.Channels[request.Channel].UserEvents.ConvertAll(input => input.BaseItem());
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, JsonSerializer.Serialize(events));
                        break;
                    }

                    case PlayerCommands.SubmitServerLog:
                    case PlayerCommands.ServerLog:
                    {
                        // Each log pair selects a different SourceThread: Service here, then
                        // Discover, System, Player, Downloader and RemoteServer, with Playback
                        // below. All are scoped to request.Channel.
                        var logs = LogWriter.GetMessages(request.Channel, SourceThread.Service, DefaultLogLines);
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, JsonSerializer.Serialize(logs));
                        break;
                    }

                    case PlayerCommands.DiscoverLogs:
                    case PlayerCommands.SubmitDiscoverLogs:
                    {
                        var logs = LogWriter.GetMessages(request.Channel, SourceThread.Discover, DefaultLogLines);
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, JsonSerializer.Serialize(logs));
                        break;
                    }

                    case PlayerCommands.SubmitAllLogs:
                    case PlayerCommands.AllLogs:
                    {
                        var logs = LogWriter.GetMessages(request.Channel, SourceThread.System, DefaultLogLines);
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, JsonSerializer.Serialize(logs));
                        break;
                    }

                    case PlayerCommands.SubmitPlayerLog:
                    case PlayerCommands.PlayerLogs:
                    {
                        var logs = LogWriter.GetMessages(request.Channel, SourceThread.Player, DefaultLogLines);
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, JsonSerializer.Serialize(logs));
                        break;
                    }

                    case PlayerCommands.SubmitDownloaderLog:
                    case PlayerCommands.DownloaderLog:
                    {
                        var logs = LogWriter.GetMessages(request.Channel, SourceThread.Downloader, DefaultLogLines);
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, JsonSerializer.Serialize(logs));
                        break;
                    }

                    case PlayerCommands.RemoteLog:
                    {
                        var logs = LogWriter.GetMessages(request.Channel, SourceThread.RemoteServer, DefaultLogLines);
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, JsonSerializer.Serialize(logs));
                        break;
                    }

                    case PlayerCommands.SubmitPlayLog:
                    case PlayerCommands.Playback:
                    case PlayerCommands.Logs:
                    {
                        // Three codes share the Playback log.
                        var logs = LogWriter.GetMessages(request.Channel, SourceThread.Playback, DefaultLogLines);
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, JsonSerializer.Serialize(logs));
                        break;
                    }

                    case PlayerCommands.SubmitDirectoryInfo:
                    case PlayerCommands.DirectoryInfo:
                    {
                        // The acknowledgement is added first, so a successful lookup yields two
                        // CommandExecuted messages: the command text, then the listing.
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, Convert.ToString(request.Command));
                        string[] information = null;
                        var applicationFolder = Path.Combine(DownloadPlayer.GeneralSettings.ApplicationPath, request.Value[0]);
                        // The lookup first tries Value[0] under ApplicationPath and then Value[0]
                        // as given. A rooted Value[0] makes both checks test the same path.
                        if (Directory.Exists(applicationFolder))
                            information = FileSystem.DirectoryInformation(applicationFolder);
                        else if (Directory.Exists(request.Value[0]))
                            information = FileSystem.DirectoryInformation(request.Value[0]);

                        if (information != null)
                            message.Add(channelIndex, PlayerMessages.CommandExecuted, information);
                        else
                            message.Add(channelIndex, PlayerMessages.CommandExecuted, new DirectoryNotFoundException().ToString());
                        break;
                    }

                    case PlayerCommands.SubmitFile:
                    case PlayerCommands.FileInfo:
                    {
                        // Value[0] is wrapped in FileContentsEventArgs, and only its FileName is
                        // used below.
                        var contents = new FileContentsEventArgs(request.Value[0]);
                        if (!File.Exists(contents.FileName))
                        {
                            message.Add(channelIndex, PlayerMessages.CommandExecuted, $"{contents.FileName} does not exist.");
                        }
                        else if (new System.IO.FileInfo(contents.FileName).Length > 1000000L)
                        {
                            message.Add(channelIndex, PlayerMessages.CommandExecuted, $"{contents.FileName} too large.");
                        }
                        else
                        {
                            using (var reader = new StreamReader(contents.FileName))
                            {
                                // The whole file is read as text into a single reply, and the
                                // using block closes the reader.
                                message.Add(channelIndex, PlayerMessages.CommandExecuted, reader.ReadToEnd());
                            }
                        }
                        break;
                    }

                    case PlayerCommands.GetDownloadFiles:
                        // Reports the downloader's master download list serialized as stored.
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, JsonSerializer.Serialize(DownloadPlayer.Downloader.MasterDownloads));
                        break;

                    case PlayerCommands.SubmitDownloadStatus:
                    case PlayerCommands.DownloadStatus:
                    {
                        // Reports the shared downloader's current state, whatever the requested
                        // channel.
                        var downloaderState = DownloadPlayer.Downloader.CurrentState;
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, JsonSerializer.Serialize(downloaderState));
                        break;
                    }

                    case PlayerCommands.LoadChannelSettings:
                    {
                        // LoadChannelSettings sends the result of GetChannelSettings, whereas
                        // ChannelSettings below serializes the whole Settings object.
                        var channelSettings = DownloadPlayer.Channels[request.Channel].Settings.GetChannelSettings();
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, JsonSerializer.Serialize(channelSettings));
                        break;
                    }

                    case PlayerCommands.ChannelSettings:
                    {
                        var playerSettings = DownloadPlayer.Channels[request.Channel].Settings;
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, JsonSerializer.Serialize(playerSettings));
                        break;
                    }

                    case PlayerCommands.GeneralSettings:
                    {
                        var generalSettings = DownloadPlayer.GeneralSettings;
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, JsonSerializer.Serialize(generalSettings));
                        break;
                    }

                    case PlayerCommands.DownloaderSettings:
                    {
                        var downloaderSettings = DownloadPlayer.DownloaderSettings;
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, JsonSerializer.Serialize(downloaderSettings));
                        break;
                    }

                    case PlayerCommands.SubmitPlayerSettings:
                    {
                        // The reply is built by plain concatenation: general settings text, then
                        // the downloader's Full-format text, then every non-null channel's
                        // settings inside one "<Channel>…</Channel>" block. With no non-null
                        // channel, the block is just "<Channel></Channel>".
                        var settings = "";
                        settings += DownloadPlayer.GeneralSettings.ToString();
                        settings += DownloadPlayer.DownloaderSettings.ToString(DownloadSettingsFormat.Full);
                        settings += "<Channel>";
                        foreach (var channel in DownloadPlayer.Channels)
                        {
                            if (channel == null)
                                continue;
                            settings += channel.Settings.ToString();
                        }
                        settings += "</Channel>";
                        // This is the only reply sent as PlayerSettings instead of
                        // CommandExecuted.
                        message.Add(channelIndex, PlayerMessages.PlayerSettings, settings);
                        break;
                    }

                    case PlayerCommands.SubmitNetworkInformation:
                    case PlayerCommands.NetworkInformation:
                    {
                        var details = string.Empty;
                        // Wi-Fi statistics are gathered only when the check_wifi program is
                        // present at that path. Otherwise details stays empty and the reply starts
                        // with a newline before the MAC address text.
                        if (File.Exists("/usr/bin/check_wifi"))
                        {
                            var stats = NetworkDevice.GetWifiStats();
                            details = stats.Details;
                        }
                        var information = details + "\n" + NetworkDevice.GetWifiNetworkMacAddressMessage();
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, information);
                        break;
                    }

                    case PlayerCommands.DownloadFile:
                    {
                        // The client is disposed when the using block ends, after DownloadFile
                        // returns.
                        using (var client = new HttpClient(DownloadPlayer.DownloaderSettings, SourceThread.Server))
                        {
                            var uri = new Uri(request.Value[0]);
                            var destination = DownloadPlayer.GeneralSettings.DownloadPath;
                            if (request.Value.Count >= 2)
                            {
                                // A value containing ":\\" (a drive-style path such as C:\\media)
                                // or starting with "/" is used as given. Anything else is treated
                                // as relative to ApplicationPath. With fewer than two values,
                                // DownloadPath is used.
                                if (request.Value[1].Contains(":\\"))
                                    destination = request.Value[1];
                                else if (request.Value[1].StartsWith("/"))
                                    destination = request.Value[1];
                                else
                                    destination = Path.Combine(DownloadPlayer.GeneralSettings.ApplicationPath, request.Value[1]);
                            }

                            LogWriter.WriteLine($"Downloading {uri} to destination {destination}", LogMode.Verbose, SourceThread.Server);

                            // The absolute URI is split at its last slash. A URI ending in
                            // ".../folder/clip.mp4" gives the base ".../folder" and the fileName
                            // "/clip.mp4", slash included. That same name is used for both the
                            // remote and the local file. Credentials and proxy come from the
                            // downloader settings.
                            var lastSlash = uri.AbsoluteUri.LastIndexOf("/", StringComparison.Ordinal);
                            var fileName = uri.AbsoluteUri.Substring(lastSlash);
                            client.DownloadFile(
                                uri.AbsoluteUri.Substring(0, lastSlash),
                                fileName,
                                destination,
                                fileName,
                                new NetworkCredential(DownloadPlayer.DownloaderSettings.ProxyUser, DownloadPlayer.DownloaderSettings.ProxyPassword),
                                DownloadPlayer.DownloaderSettings.ProxyServer,
                                "");
                        }
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, Convert.ToString(request.Command));
                        break;
                    }

                    case PlayerCommands.RunFile:
                    {
                        // The run arguments are built from Value[0], and their FileName and
                        // Arguments go to Exec.Run. The acknowledgement follows once Run returns.
                        var run = new RunFileEventArgs(request.Value[0]);
                        Exec.Run(run.FileName, run.Arguments);
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, Convert.ToString(request.Command));
                        break;
                    }

                    case PlayerCommands.BroadcastMessage:
                        // Needs three values, passed as action, key and data in that order.
                        OnBroadcastMessage(request.Value[0], request.Value[1], request.Value[2]);
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, Convert.ToString(request.Command));
                        break;

                    case PlayerCommands.ReSyncPlaylists:
                    case PlayerCommands.SyncPlaylists:
                        // After syncing, the SyncPlaylists setting is switched on and written to
                        // disk only when it was off, so repeated syncs do not rewrite the
                        // settings.
                        DownloadPlayer.Server.SyncServerPlaylists(request.Channel);
                        if (!DownloadPlayer.GeneralSettings.SyncPlaylists)
                        {
                            DownloadPlayer.GeneralSettings.SyncPlaylists = true;
                            DownloadPlayer.GeneralSettings.Write();
                        }
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, Convert.ToString(request.Command));
                        break;

                    case PlayerCommands.RestartPlayerSofware:
                        // Only sets the two flags on DownloadPlayer; no restart happens inside
                        // this method.
                        DownloadPlayer.RestartRequired = true;
                        DownloadPlayer.ModeShutdownApp = true;
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, Convert.ToString(request.Command));
                        break;

                    case PlayerCommands.GetBass:
                    {
                        // BASS devices, ASIO devices and DirectShow cards are each enumerated
                        // fresh on every request and serialized as returned.
                        var devices = BassHelper.GetAudioDevices();
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, JsonSerializer.Serialize(devices));
                        break;
                    }

                    case PlayerCommands.GetAsio:
                    {
                        var devices = BassHelper.GetAsioDevices();
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, JsonSerializer.Serialize(devices));
                        break;
                    }

                    case PlayerCommands.GetDShow:
                    {
                        // A new broker is created for each DirectShow request.
                        var broker = new DirectShowFilterBroker();
                        var cards = broker.GetAudioCards();
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, JsonSerializer.Serialize(cards));
                        break;
                    }

                    case PlayerCommands.GetBassChannels:
                    {
                        // The device identifier is passed as the raw Value[0] string.
                        var channels = BassHelper.GetAudioChannels(request.Value[0]);
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, JsonSerializer.Serialize(channels));
                        break;
                    }

                    case PlayerCommands.GetAsioChannels:
                    {
                        var channels = BassHelper.GetAsioAudioChannels(request.Value[0]);
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, JsonSerializer.Serialize(channels));
                        break;
                    }

                    case PlayerCommands.GetDShowChannels:
                    {
                        var broker = new DirectShowFilterBroker();
                        var channels = broker.GetAudioCardChannels();
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, JsonSerializer.Serialize(channels));
                        break;
                    }

                    case PlayerCommands.SetAllAudioAllocations:
                    {
                        var restart = false;
                        // Data must be a JSON array of AudioCard objects. A restart is flagged
                        // when any applied card changes a channel's output mode.
                        var cards = JsonSerializer.Deserialize<AudioCard[]>(request.Data);
                        foreach (var card in cards)
                        {
                            try
                            {
                                // Null entries are skipped.
                                if (card == null)
                                    continue;
                                // The upper bound is TotalChannels - 1. With 4 channels,
                                // allocations 1 to 3 are applied and 4 is skipped. An allocation
                                // of 0 or below is never applied either, because of the checks
                                // below.
                                if (card.Allocated > DownloadPlayer.TotalChannels - 1)
                                    continue;
                                // A restart is needed when the card's Mode differs from the
                                // channel's current VideoOutputMode.
                                if (card.Allocated > 0 && DownloadPlayer.Channels[card.Allocated].Settings.VideoOutputMode != card.Mode)
                                    restart = true;
                                if (card.Allocated > 0)
                                    DownloadPlayer.Channels[card.Allocated].RequestCommand(PlayerCommands.SetAudioCard, new object[] { card });
                            }
                            catch (Exception ex)
                            {
                                // The catch is per card, so one failing card is logged and the
                                // remaining cards are still applied.
                                LogWriter.WriteLine(channelIndex, $"Sort() {ex.Message}", LogMode.Error, SourceThread.System);
                            }
                        }
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, Convert.ToString(request.Command));
                        // The restart flags are set only after every card is processed and the
                        // acknowledgement is added.
                        if (restart)
                        {
                            DownloadPlayer.ModeShutdownApp = true;
                            DownloadPlayer.RestartRequired = true;
                        }
                        break;
                    }

                    case PlayerCommands.GetAllAudioAllocations:
                    {
                        var cards = new List<AudioCard>();
                        var broker = new DirectShowFilterBroker();
                        // Outputs are listed in a fixed order: DirectShow, then BASS, then ASIO.
                        cards.AddRange(broker.GetAllAudioOuts());
                        cards.AddRange(BassHelper.GetAllBassAudioOuts());
                        cards.AddRange(BassHelper.GetAllAsioAudioOuts());
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, JsonSerializer.Serialize(cards));
                        break;
                    }

                    case PlayerCommands.GetAllBassAllocations:
                    {
                        var cards = new List<AudioCard>();
                        cards.AddRange(BassHelper.GetAllBassAudioOuts());
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, JsonSerializer.Serialize(cards));
                        break;
                    }

                    case PlayerCommands.GetAllWdmAllocations:
                    {
                        var cards = new List<AudioCard>();
                        var broker = new DirectShowFilterBroker();
                        cards.AddRange(broker.GetAllAudioOuts());
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, JsonSerializer.Serialize(cards));
                        break;
                    }

                    case PlayerCommands.GetAllAsioAllocations:
                    {
                        var cards = new List<AudioCard>();
                        cards.AddRange(BassHelper.GetAllAsioAudioOuts());
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, JsonSerializer.Serialize(cards));
                        break;
                    }

                    case PlayerCommands.GetScreens:
                    {
                        var visualScreen = new VisualScreen();
                        // The screen list is built from the current channels through a new
                        // VisualScreen.
                        var screens = visualScreen.GetScreens(DownloadPlayer.Channels);
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, JsonSerializer.Serialize(screens));
                        break;
                    }

                    case PlayerCommands.SetScreens:
                    {
                        var outputs = JsonSerializer.Deserialize<VideoOutput[]>(request.Data);
                        foreach (var output in outputs)
                        {
                            // Outputs with Allocated below 1 are skipped.
                            if (output.Allocated < 1)
                                continue;
                            // ScreenIndex is set directly on the channel's settings, and the
                            // channel is then asked to save them. An Allocated value past the end
                            // of the channel array throws, which ends the loop with an Error.
                            // Outputs handled before that keep their new index.
                            DownloadPlayer.Channels[output.Allocated].Settings.ScreenIndex = output.Index;
                            DownloadPlayer.Channels[output.Allocated].RequestCommand(PlayerCommands.SaveSettings, Array.Empty<object>());
                        }
                        message.Add(channelIndex, PlayerMessages.CommandExecuted, Convert.ToString(request.Command));
                        break;
                    }

                    default:
                        // Unknown codes get a NotImplemented reply carrying the command text,
                        // after any CommandId.
                        message.Add(channelIndex, PlayerMessages.NotImplemented, Convert.ToString(request.Command));
                        break;
                }

                // Reached only when the case finished without throwing, including the
                // null-collection early exits.
                return true;
            }
            catch (Exception ex)
            {
                // The same text is logged under channelIndex and returned as an Error. Replies
                // already added for this command stay in front of it.
                LogWriter.WriteLine(channelIndex,
                    $"Error Executing Command {request.Command} with data {request.Value}\n{ex.Message}",
                    LogMode.Error, SourceThread.System);
                message.Add(channelIndex, PlayerMessages.Error,
                    $"Error Executing Command {request.Command} with data {request.Value}\n{ex.Message}");
                return false;
            }
        }

        #endregion


        #region >>---------  EVENTS  ---------<<
        /// <summary>
        /// The handler returns a string. When several handlers are subscribed, a multicast
        /// invocation returns the value of the last one.
        /// </summary>
        public delegate string PlayerStatusEventHandler(object sender, PlayerEventArgs e);

        public static event PlayerStatusEventHandler StatusEvent;

        public static string OnPlayerStatus(int channelIndex)
        {
            // With no subscriber, the empty string is returned.
            if (StatusEvent == null)
                return string.Empty;

            return StatusEvent(null, new PlayerEventArgs(channelIndex));
        }

        public delegate string RemoteRefreshEventHandler(object sender, PlayerEventArgs e);

        public static event RemoteRefreshEventHandler RemoteRefreshEvent;

        /// <summary>
        /// Same pattern as OnPlayerStatus: the empty string with no subscriber, otherwise the last
        /// handler's string. Result never raises it.
        /// </summary>
        public static string OnRemoteRefresh(int channelIndex)
        {
            if (RemoteRefreshEvent == null)
                return string.Empty;

            return RemoteRefreshEvent(null, new PlayerEventArgs(channelIndex));
        }

        public delegate void RemoteShutdownEventHandler(object sender, PlayerEventArgs e);

        public static event RemoteShutdownEventHandler RemoteShutdownEvent;

        public static void OnRemoteShutdown()
        {
            // Always reports channel 0 to the shutdown handlers.
            RemoteShutdownEvent?.Invoke(null, new PlayerEventArgs(0));
        }

        public delegate void RemoteNotificationEventHandler(object sender, NotificationEventArgs e);

        public static event RemoteNotificationEventHandler RemoteNotificationEvent;

        public static void OnRemoteNotification(object sender, NotificationEventArgs e)
        {
            // The incoming sender is not forwarded; subscribers always receive null, with e passed
            // through unchanged.
            RemoteNotificationEvent?.Invoke(null, e);
        }

        public static event EventHandler StartSyncVideoPlayback;

        public static void OnStartSyncVideoPlayback()
        {
            // Raised with empty args; the argument list carries no channel.
            StartSyncVideoPlayback?.Invoke(null, EventArgs.Empty);
        }

        public delegate void PlayerStateEventHandler(object sender, PlayerEventArgs e);

        public static event PlayerStateEventHandler PlayStateEvent;

        public static void OnPlayerState(int channel)
        {
            // The channel number is the only data passed to state handlers.
            PlayStateEvent?.Invoke(null, new PlayerEventArgs(channel));
        }

        public delegate void ReloadSettingsEventHandler(object sender, PlayerEventArgs e);

        public static event ReloadSettingsEventHandler ReloadSettingsEvent;


        public static void OnReloadSettings()
        {
            // The args are built without a channel, so handlers cannot tell which channel asked;
            // the same holds for the native variant below.
            ReloadSettingsEvent?.Invoke(null, new PlayerEventArgs());
        }
        public delegate void ReloadNativeSettingsEventHandler(object sender, PlayerEventArgs e);

        public static event ReloadNativeSettingsEventHandler ReloadNativeSettingsEvent;

        public static void OnReloadNativeSettings()
        {
            ReloadNativeSettingsEvent?.Invoke(null, new PlayerEventArgs());
        }

        public delegate void BroadcastMessageEventHandler(object sender, BroadcastMessageEventArgs e);

        public static event BroadcastMessageEventHandler BroadcastMessageEvent;


        public static void OnBroadcastMessage(string action, string key, string data)
        {
            // The three strings are packed into the args in the same order as the parameters.
            BroadcastMessageEvent?.Invoke(null, new BroadcastMessageEventArgs(action, key, data));
        }

        /// <summary>
        /// Set Volume On All Channels 
        /// e.Channel == Sender
        /// ExtraData == Volume
        /// </summary>

        public delegate int MasterVolumeChanged(object sender, PlayerEventArgs e);

        /// <summary>
        /// Handlers receive the volume as a string in ExtraData and the sending channel in Channel.
        /// They return the volume as an int.
        /// </summary>
        public static event MasterVolumeChanged MasterVolumeChangedEvent;


        public static int OnMasterVolumeChange(int channelIndex, int volume)
        {
            // With no subscriber, the requested volume is returned unchanged, so 75 returns 75.
            if (MasterVolumeChangedEvent == null)
                return volume;

            // With several subscribers, only the last handler's int is returned.
            return MasterVolumeChangedEvent(
                null,
                new PlayerEventArgs
                {
                    ExtraData = volume.ToString(),
                    Channel = channelIndex
                });
        }

        public delegate void RestartOperatingSystem(object sender, RestartOsEventArgs e);

        public static event RestartOperatingSystem RestartOperatingSystemEvent;

        public static void OnOperatingSystemRestart(bool shutdown)
        {
            // The shutdown flag is passed through. Result raises this event only with false.
            RestartOperatingSystemEvent?.Invoke(null, new RestartOsEventArgs(shutdown));
        }

        public delegate List<PlayerMessage> CreateStatusMessage(object sender, EventArgs e);

        public static event CreateStatusMessage CreateStatusMessageEvent;

        public static List<PlayerMessage> OnCreateStatusMessage()
        {
            // With no subscriber, a new empty list is returned. Otherwise the last handler's list
            // is returned.
            return CreateStatusMessageEvent == null ? 
                new List<PlayerMessage>() : CreateStatusMessageEvent(null, EventArgs.Empty);
        }
        #endregion






    }

}
