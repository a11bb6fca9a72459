/*
 * Keeps one channel's timetable of profile time slots, the slot now in force and the playlist
 * built for it, and decides when that playlist must be rebuilt. The Load methods read the slots
 * for the current moment through Profile.Load, take CurrentProfile(false) as the active slot, and
 * build the playlist according to TimeTableType: visuals through LoadVisuals, music and profile
 * timetables through the channel's generation settings. The public LoadPlaylist overloads let a
 * caller impose a user list or a chosen profile, recording an OverrideProfile value and a resume
 * rule. After each item, CheckTimeSlotChanged reshuffles repeating lists, forces a timetable
 * resume when a non-repeating list runs out, and otherwise resumes according to ResumeProfileType.
 * PrepareNextPlayItem and IsVisualFinished step visual timetables by wall-clock time, and Playing
 * finds the item whose scheduled play time covers a given moment. Most methods catch exceptions
 * and log them instead of throwing.
 */
using Torrino.Shared.Configuration;
using Torrino.Shared.Database;
using Torrino.Shared.Logging;
using Torrino.Shared.Player.Trigger;
using Torrino.Shared.Utilities;
using System;
using System.Collections.Generic;
using System.IO;

namespace Torrino.Shared.Player
{
    /// <summary>
    /// Caches the current channel timetable on the PC.
    /// This allows a player to run independent if the has lost its connection.
    /// As soon as the connection is regained, the current playlist is updated.
    /// </summary>
    public class TimeTableBase
    {
        /// <summary>
        /// Compared against ProfileResumeTime at the end of LoadPlaylist(ProfileItem, ...), where a
        /// resume time of midnight is replaced by DefaultResumeTime.
        /// </summary>
        private const string DefaultMidNightTime = "00:00:00";
        /// <summary>
        /// Fallback resume time used whenever the resume settings are reset or the supplied resume
        /// time is empty or midnight; under ProfileResumeType.Time it is reached only in the last
        /// second of the day.
        /// </summary>
        private const string DefaultResumeTime = "23:59:59";

        /// <summary>
        /// Sets the defaults every load path starts from: override by Profile, resume by TimeSlot
        /// and an end-of-day resume time. If a constructor call throws, the error is logged and the
        /// properties after it stay null. ScheduledTimeSlot is not set here.
        /// </summary>
        public TimeTableBase(int channelIndex, string applicationPath, ProfileType loadType)
        {
            try
            {
                CurrentTimeTable = new Profile(channelIndex, applicationPath);
                CurrentTimeSlot = new ProfileItem();
                PlayList = new Playlist(applicationPath);
                CurrentItem = new PlayItem();
                NextItem = new PlayItem();
                TimeTableType = loadType;
                OverrideProfile = ProfileOverrideType.Profile;
                ResumeProfileType = ProfileResumeType.TimeSlot;
                ProfileResumeTime = TimeTableBase.DefaultResumeTime;
            }
            catch (System.Exception ex)
            {
                LogWriter.WriteLine(channelIndex, "TimeTable "+ex.Message, LogMode.Error, SourceThread.Player);
            }
        }

        public Profile CurrentTimeTable { get; set; }       
        /// <summary>
        /// The slot whose playlist is loaded; CheckIfTimeSlotChanged compares its ProfileId with
        /// the timetable's current profile to detect a slot change.
        /// </summary>
        public ProfileItem CurrentTimeSlot { get; set; }
        public ProfileItem ScheduledTimeSlot { get; set; }
        public Playlist PlayList { get; set; }
        public PlayItem CurrentItem { get; set; }
        /// <summary>
        /// Reset on each music or profile load; Playing uses it as the item after CurrentItem,
        /// whose play time bounds the current item's window.
        /// </summary>
        private PlayItem NextItem { get; set; }

        /// <summary>
        /// Determines if this timetable is a music/visuals timetable, or an admin timetable.
        /// The admin time table are profiles that run xxx time before/after midnight.
        /// </summary>
        public ProfileType TimeTableType { get; set; }

        /// <summary>
        /// When the PlayAdminProfile.exe process loads, it sets the profiles to not resume
        /// </summary>
        public ProfileResumeType ResumeProfileType { get; set; }

        /// <summary>
        /// When the PlayAdminProfile.exe process loads, it overrides the timetable time slot
        /// </summary>
        public ProfileOverrideType OverrideProfile { get; set; }

        /// <summary>
        /// A time-of-day string such as "18:00:00", parsed by Convert.ToDateTime in
        /// CheckTimeSlotChanged when ResumeProfileType is Time.
        /// </summary>
        public string ProfileResumeTime { get; set; }

        /// <summary>
        /// A daily playlist is named from today's date in "dd MMMM yyyy" form (day, full month
        /// name, year in the current culture); under a Profile override the active slot's name is
        /// used; any other override reports the name stored on the playlist.
        /// </summary>
        public string PlaylistName
        {
            get
            {
                if (PlayList.DailyPlaylist)
                {
                    return System.DateTime.Now.ToString("dd MMMM yyyy");
                }
                else if (OverrideProfile == ProfileOverrideType.Profile)
                {
                    return CurrentTimeSlot.PlaylistName;
                }
                else return PlayList.ShortName;
            }
        }

        public void ScheduleProfileItem(ProfileItem p)
        {
            ScheduledTimeSlot = p;
        }

        /// <summary>
        /// Stores the caller's override but always resets the resume rule to TimeSlot with the
        /// end-of-day resume time; the catch restores the constructor defaults. The playlist is
        /// then rebuilt as a music playlist from the slot in force now, whatever TimeTableType the
        /// slot was loaded for.
        /// </summary>
        public void LoadMusic(ChannelConfiguration settings, GeneralConfiguration general, IDataSource database,ProfileOverrideType overrideProfile, ref PlayHistory history, EnergyMapper energyMap)
        {
            try
            {
                OverrideProfile = overrideProfile;
                ResumeProfileType = ProfileResumeType.TimeSlot;
                ProfileResumeTime = DefaultResumeTime;
            }
            catch (System.Exception ex)
            {
                LogWriter.WriteLine(settings.Index, "Load Error " + ex.Message+" using default resume type.", LogMode.Error, SourceThread.Player);
                ResumeProfileType = ProfileResumeType.TimeSlot;
                OverrideProfile = ProfileOverrideType.Profile;
                ProfileResumeTime = DefaultResumeTime;
            }

            try
            {
                //get timeslots from database
                CurrentTimeTable.Load(settings.Index, database, TimeTableType, System.DateTime.Now);
                CurrentTimeSlot = CurrentTimeTable.CurrentProfile(false);
                // The target length passed in comes from the timetable's PlaylistDuration for the
                // same profile id, so the generated list is sized to that slot.
                PlayList.LoadPlaylist(settings.Index, settings.PlaylistGenerationMode, database, CurrentTimeSlot.ProfileId, CurrentTimeSlot.Shuffle, TimeTableType, true,
                    settings.ArtistCollisionDepth, settings.TrackCollisionDepth, settings.EvenChristmas, CurrentTimeSlot.PlayOrder, CurrentTimeSlot.BpmOrder, settings.FeaturedArtist, settings.FeaturedArtistMaxDepth, ref history, settings.InsertRatioAudio, general.MediaPath,
                    CurrentTimeTable.PlaylistDuration(CurrentTimeSlot.ProfileId,true), general.EncryptionEnabled, energyMap);
                // Stored so PlaylistName still reports the slot's name when OverrideProfile is not
                // Profile.
                PlayList.ShortName = CurrentTimeSlot.PlaylistName;
                // Fresh items so playback of the new list does not continue from an item of the
                // old one.
                CurrentItem = new PlayItem();
                NextItem = new PlayItem();
            }
            catch (System.Exception ex)
            {
                LogWriter.WriteLine(settings.Index, "Load " + ex.Message, LogMode.Error, SourceThread.Player);
            }
        }

        /// <summary>
        /// Reloads the slots for the current moment and rebuilds the playlist through the private
        /// dispatcher keyed on TimeTableType; unlike LoadMusic, OverrideProfile and
        /// ResumeProfileType keep their values.
        /// </summary>
        public void Load(ChannelConfiguration settings, IDataSource database, GeneralSettings general, ref PlayHistory history, ITriggers rules, EnergyMapper energyMap)
        {
            try
            {
                //get timeslots from database
                CurrentTimeTable.Load(settings.Index, database, TimeTableType, System.DateTime.Now);
                CurrentTimeSlot = CurrentTimeTable.CurrentProfile(false);
                LoadPlaylist(settings, database, general, ref history, rules, energyMap);               
                CurrentItem = new PlayItem();
            }
            catch (System.Exception ex)
            {
                LogWriter.WriteLine(settings.Index, "Load " + ex.Message, LogMode.Error, SourceThread.Player);
            }
        }

        /// <summary>
        /// Variant for visual timetables: its dispatcher handles only the two visuals types, so for
        /// other types the slot is updated but the playlist is left unchanged.
        /// </summary>
        public void Load(ChannelConfiguration settings, IDataSource database, ITriggers rules)
        {
            try
            {
                //get timeslots from database
                CurrentTimeTable.Load(settings.Index, database, TimeTableType, System.DateTime.Now);
                CurrentTimeSlot = CurrentTimeTable.CurrentProfile(false);
                LoadPlaylist(settings, database, rules);
                CurrentItem = new PlayItem();
            }
            catch (System.Exception ex)
            {
                LogWriter.WriteLine(settings.Index, "Load " + ex.Message, LogMode.Error, SourceThread.Player);
            }
        }

        /// <summary>
        /// Builds the playlist for CurrentTimeSlot according to TimeTableType; any type not listed
        /// in the switch leaves the playlist as it was. RepeatPlaylist is not touched, so it keeps
        /// whatever value an earlier load gave it.
        /// </summary>
        private void LoadPlaylist(ChannelConfiguration settings, IDataSource database, GeneralSettings general, ref PlayHistory history, ITriggers rules, EnergyMapper energyMap)
        {
            try
            {
                switch (TimeTableType)
                {
                    //load secondary and primary playlists unless user playlist has been imported
                    case ProfileType.PrimaryVisuals:
                    case ProfileType.SecondaryVisuals:
                        // Visual playlists come from the database by slot profile id and shuffle
                        // flag; the trigger rules are passed through and the last argument is
                        // null.
                        PlayList.LoadVisuals(settings.Index, database, TimeTableType, CurrentTimeSlot.Shuffle, CurrentTimeSlot.ProfileId, rules, null);
                        break;
                    case ProfileType.Music:
                        PlayList.LoadPlaylist(settings.Index, settings.PlaylistGenerationMode, database, CurrentTimeSlot.ProfileId, CurrentTimeSlot.Shuffle, TimeTableType, true,
                                              settings.ArtistCollisionDepth, settings.TrackCollisionDepth, settings.EvenChristmas, CurrentTimeSlot.PlayOrder, CurrentTimeSlot.BpmOrder, settings.FeaturedArtist, settings.FeaturedArtistMaxDepth, ref history, settings.InsertRatioAudio, general.MediaPath,
                                              CurrentTimeTable.PlaylistDuration(CurrentTimeSlot.ProfileId, true), general.EncryptionEnabled, energyMap);
                        CurrentItem = new PlayItem();
                        NextItem = new PlayItem();
                        // With shuffling on, CheckTimeSlotChanged reshuffles the list when a
                        // repeating playlist reaches its end.
                        PlayList.ShufflePlaylist = true;
                        break;
                    case ProfileType.Profile:
                        PlayList.LoadPlaylist(settings.Index, settings.PlaylistGenerationMode, database, CurrentTimeSlot.ProfileId, CurrentTimeSlot.Shuffle, TimeTableType, true,
                                              settings.ArtistCollisionDepth, settings.TrackCollisionDepth, settings.EvenChristmas, CurrentTimeSlot.PlayOrder, CurrentTimeSlot.BpmOrder, settings.FeaturedArtist, settings.FeaturedArtistMaxDepth, ref history, settings.InsertRatioAudio, general.MediaPath,
                                              CurrentTimeTable.PlaylistDuration(CurrentTimeSlot.ProfileId, true), general.EncryptionEnabled, energyMap);
                        CurrentItem = new PlayItem();
                        NextItem = new PlayItem();
                        PlayList.ShufflePlaylist = true;
                        break;
                }
            }
            catch (System.Exception ex)
            {
                LogWriter.WriteLine(settings.Index, "LoadPlaylist " + ex.Message, LogMode.Error, SourceThread.Player);
            }
        }

        /// <summary>
        /// Only the two visuals types load anything here, so this is what the rules-only Load and
        /// CheckIfTimeSlotChanged rely on for visual channels.
        /// </summary>
        private void LoadPlaylist(ChannelConfiguration settings, IDataSource database, ITriggers rules)
        {
            try
            {
                switch (TimeTableType)
                {
                    //load secondary and primary playlists unless user playlist has been imported
                    case ProfileType.PrimaryVisuals:
                    case ProfileType.SecondaryVisuals:
                        PlayList.LoadVisuals(settings.Index, database, TimeTableType, CurrentTimeSlot.Shuffle, CurrentTimeSlot.ProfileId, rules, null);
                        break;                   
                }
            }
            catch (System.Exception ex)
            {
                LogWriter.WriteLine(settings.Index, "LoadPlaylist " + ex.Message, LogMode.Error, SourceThread.Player);
            }
        }

        /// <summary>
        /// Replaces the playlist with a caller-supplied list and marks the override as User, which
        /// makes PlaylistName report playlistName and turns off the daily playlist.
        /// </summary>
        public void LoadPlaylist(List<PlayItem> playlist, string playlistName, bool shuffle, ChannelConfiguration channelSettings, IDataSource channelDatabase, ref PlayHistory playerMusicHistory, GeneralConfiguration general, ProfileResumeType resumeProfileBehavior, string resumePlaylistTime, bool repeat, EnergyMapper energyMap)
        {
            try
            {                
                OverrideProfile = ProfileOverrideType.User;
                PlayList.DailyPlaylist = false;
                PlayList.Items = playlist;
                PlayList.ShortName = playlistName;
                // Profile id 0 on both the playlist and the synthetic slot means
                // CheckIfTimeSlotChanged sees a slot change whenever the timetable's current
                // profile has a non-zero id.
                PlayList.ProfileId = 0;

                if (shuffle)
                {
                    //load and shuffle
                    PlayList.Items = PlayList.ShuffleArray(channelSettings.Index, PlayList.Items, channelSettings.ArtistCollisionDepth, channelSettings.TrackCollisionDepth, channelSettings.EvenChristmas, channelSettings.InsertRatioAudio);
                }

                CurrentTimeSlot = new ProfileItem { PlaylistName = playlistName, ProfileId = 0 };
                // The caller's resume rule and time decide, in CheckTimeSlotChanged, when the
                // timetable takes back over from this list.
                ProfileResumeTime = resumePlaylistTime;
                ResumeProfileType = resumeProfileBehavior;
                PlayList.RepeatPlaylist = repeat;
                PlayList.ShufflePlaylist = shuffle;

                PlayList.Statistics(channelSettings.Index, energyMap);
            }
            catch (System.Exception ex)
            {
                LogWriter.WriteLine(channelSettings.Index, "LoadEnergyPlaylist " + ex.Message, LogMode.Error, SourceThread.Player);
            }
        }

        /// <summary>
        /// Loads a playlist for a chosen profile item according to its PlaylistTypeId, records the
        /// matching override and the caller's resume rule, then normalises the resume time. A null
        /// item returns without changing anything; an item type not handled in the switch still
        /// goes through the resume-time normalisation.
        /// </summary>
        public void LoadPlaylist(ProfileItem profileItem, bool shuffle, ChannelConfiguration channelSettings, IDataSource channelDatabase, ref PlayHistory playerMusicHistory, GeneralConfiguration general, ProfileResumeType resumeProfileBehavior, string resumePlaylistTime, bool repeat, EnergyMapper energyMap)
        {
            try
            {
                if (profileItem == null)
                {
                    return;
                }

                LogWriter.WriteLine(channelSettings.Index, "Loading Playlist " + profileItem.PlaylistName, LogMode.Information, SourceThread.Player);

                switch (profileItem.PlaylistTypeId)
                {
                    case ProfileType.Unknown:
                    case ProfileType.Music:
                        // Music and unknown types are treated as a profile chosen from the
                        // timetable, so PlaylistName keeps reporting the slot name.
                        OverrideProfile = ProfileOverrideType.Profile;

                        if (profileItem.ProfileId == 0)
                        {
                            //user soft has used the live profile selection process
                            //use profile name in an attempt to retrieve profile id so that we can use the playlist composition to build the playlist
                            profileItem = CurrentTimeTable.SelectProfileByName(profileItem.PlaylistName);                         
                        }

                        // When the id was 0, the item has just been replaced by the one found by
                        // name, so the duration and composition below belong to that timetable
                        // profile.
                        var profileDuration = CurrentTimeTable.PlaylistDuration(profileItem.ProfileId, true);
                        // The playlist is always generated as ProfileType.Music here, whatever the
                        // item's type, using the item's play and BPM order rather than the current
                        // slot's.
                        PlayList.LoadPlaylist(channelSettings.Index, channelSettings.PlaylistGenerationMode, channelDatabase, profileItem.ProfileId, shuffle, ProfileType.Music, true,
                                              channelSettings.ArtistCollisionDepth, channelSettings.TrackCollisionDepth, channelSettings.EvenChristmas, profileItem.PlayOrder, profileItem.BpmOrder, channelSettings.FeaturedArtist, channelSettings.FeaturedArtistMaxDepth, ref playerMusicHistory,
                                              channelSettings.InsertRatioAudio, general.MediaPath,
                                              profileDuration, general.EncryptionEnabled, energyMap);
                        PlayList.ShortName = profileItem.PlaylistName;
                        CurrentTimeSlot = profileItem;
                        ProfileResumeTime = resumePlaylistTime;
                        ResumeProfileType = resumeProfileBehavior;
                        PlayList.RepeatPlaylist = repeat;
                        PlayList.ShufflePlaylist = shuffle;
                        break;

                    case ProfileType.Events:

                        // Events use a separate Playlist overload taking the item's own type and a
                        // 0 argument, with no play order, BPM order or history.
                        OverrideProfile = ProfileOverrideType.UserEvent;
                        PlayList.DailyPlaylist = false;

                        if (profileItem.ProfileId == 0)
                        {
                            //user soft has used the live profile selection process
                            //use profile name in an attempt to retrieve profile id so that we can use the playlist composition to build the playlist
                            profileItem = CurrentTimeTable.SelectProfileByName(profileItem.PlaylistName);
                        }

                        PlayList.LoadPlaylist(channelSettings.Index, channelDatabase, profileItem.ProfileId, shuffle, profileItem.PlaylistTypeId, true, channelSettings.ArtistCollisionDepth, channelSettings.TrackCollisionDepth, channelSettings.EvenChristmas, 0, channelSettings.InsertRatioAudio, energyMap);
                        PlayList.ShortName = profileItem.PlaylistName;
                        CurrentTimeSlot = profileItem;
                        ProfileResumeTime = resumePlaylistTime;
                        ResumeProfileType = resumeProfileBehavior;
                        PlayList.RepeatPlaylist = repeat;
                        PlayList.ShufflePlaylist = shuffle;
                        break;

                    case ProfileType.User:
                        OverrideProfile = ProfileOverrideType.User;
                        PlayList.DailyPlaylist = false;
                        // User playlists are read from the reference file named on the item
                        // instead of being generated, and are shuffled afterwards only if asked.
                        PlayList.Items = PlayList.LoadPlaylistFromReferenceFile(channelSettings.Index, profileItem.PlaylistFileName, channelDatabase, MusicExceptionType.Normal);
                        PlayList.ShortName = profileItem.PlaylistName;
                        PlayList.ProfileId = profileItem.ProfileId;

                        if (shuffle)
                        {
                            //load and shuffle
                            PlayList.Items = PlayList.ShuffleArray(channelSettings.Index, PlayList.Items, channelSettings.ArtistCollisionDepth, channelSettings.TrackCollisionDepth, channelSettings.EvenChristmas, channelSettings.InsertRatioAudio);
                        }

                        CurrentTimeSlot = profileItem;                        
                        ProfileResumeTime = resumePlaylistTime;
                        ResumeProfileType = resumeProfileBehavior;
                        PlayList.RepeatPlaylist = repeat;
                        PlayList.ShufflePlaylist = shuffle;

                        PlayList.Statistics(channelSettings.Index, energyMap);
                        break;
                }

                // An empty or missing resume time falls back to the end of the day.
                if (string.IsNullOrEmpty(ProfileResumeTime))
                {
                    ProfileResumeTime = DefaultResumeTime;
                }

                //if resume time is midnight then set to the end of the day
                if (ProfileResumeTime == DefaultMidNightTime)
                {
                    // Under ProfileResumeType.Time the check is now >= resume time, which 00:00:00
                    // would satisfy at every check and force an immediate resume; 23:59:59 defers
                    // it to the end of the day.
                    ProfileResumeTime = DefaultResumeTime;
                }
            }
            catch (System.Exception ex)
            {
                LogWriter.WriteLine(channelSettings.Index, "LoadPlaylist " + ex.Message, LogMode.Error, SourceThread.Player);
            }
        }

     /// <summary>
     ///  Checks play order in playlist and manages selection
     ///  Update the channel history prior to the media item.
     ///  We use this value to determine playtime
     /// </summary>
     public PlayItem PrepareNextPlayItem(ChannelConfiguration settings, GeneralConfiguration general, int parentDurationInSeconds)
        {
            // Only visual timetables advance here: the next track is requested and stamped with
            // its start and end times. For other timetable types CurrentItem is returned
            // unchanged, and on an exception the result is null.
            try
            {
                //dont update after a product selection started playing
                switch (TimeTableType)
                {
                    case ProfileType.SecondaryVisuals:
                    case ProfileType.PrimaryVisuals:
                        CurrentItem = PlayList.RequestNextTrack(settings.Index, general.EncryptionEnabled);

                        // An item with no file name means no track was supplied; it is returned
                        // without timing so the caller can detect it.
                        if (string.IsNullOrEmpty(CurrentItem.FileName)) return CurrentItem;

                        // Absolute end time in whole seconds on the DateTime tick scale; an item
                        // of 30 seconds ends 30 seconds after now on that scale.
                        CurrentItem.EndTimeInSeconds = System.DateTime.Now.Ticks / TimeSpan.TicksPerSecond + CurrentItem.DurationInSeconds;
                        CurrentItem.DateTimePlayed = System.DateTime.Now;
                        CurrentItem.PlayTime24Hrs = System.DateTime.Now.ToString("HH:mm:ss");
                        // End time as a time-of-day string built from the start time and the
                        // item's duration; IsVisualFinished compares the clock against this value.
                        CurrentItem.EndTime24Hrs = TimeUtils.FormatToHourMinutesSeconds(TimeUtils.FormatToSeconds(CurrentItem.PlayTime24Hrs) + TimeUtils.FormatToSeconds(CurrentItem.Duration), false);

                        //Parse Media Type store file name info
                        CurrentItem.ParseMediaType(Path.GetDirectoryName(CurrentItem.LongFileName(general.MediaPath, false)), general.LicenceKey, settings.ZoneId.ToString(), general.StoreId, parentDurationInSeconds);

                        CurrentItem.IsParent = false;

                        LogWriter.WriteLine(settings.Index, "PrepareNextPlayItem Items: "+PlayList.Count.ToString()+" Index: "+PlayList.PlayIndex.ToString(), LogMode.Verbose, SourceThread.Player);
                        break;

                }

                return CurrentItem;
            }
            catch (System.Exception ex)
            {
                LogWriter.WriteLine(settings.Index, "PrepareNextPlayItem " + ex.Message, LogMode.Error, SourceThread.Player);
                return null;
            }
        }

        /// <summary>
        /// Moves PlayIndex back one step so the last requested item is taken again, never going
        /// below -1: index 0 becomes -1, and -1 stays as it is.
        /// </summary>
        public void AbortNextPreparePlayItem()
        {
            if(PlayList.PlayIndex > -1)
            {
                PlayList.PlayIndex--;
            }
        }

        /// <summary>
        /// Compares the cached timetable's current slot with CurrentTimeSlot; the database is not
        /// read again, so a Load must have run first. The same profile id without forceResume
        /// returns false and changes nothing; otherwise the slot is switched, the override and
        /// resume rule are reset to Profile and TimeSlot, and true is returned even if the playlist
        /// was kept.
        /// </summary>
        public bool CheckIfTimeSlotChanged(ChannelConfiguration settings, IDataSource database, bool forceResume, GeneralSettings general, ref PlayHistory history, ITriggers rules, EnergyMapper energyMap)
        {
            try
            {
                ProfileItem profileItem = null;

                //get profile
                profileItem = CurrentTimeTable.CurrentProfile(false);

                //check for soft profile change
                if (((profileItem.ProfileId == CurrentTimeSlot.ProfileId) && !forceResume))
                {
                    return false;
                }

                // The null check guards only the log line; CurrentTimeSlot is replaced in either
                // case.
                if(profileItem.PlaylistName != null)
                LogWriter.WriteLine(settings.Index, "Loading timetable.  " + profileItem.PlaylistName, LogMode.Information, SourceThread.Player);
                CurrentTimeSlot = profileItem;

                //only load a new profile if the timetable resume type is not daily
                if (!PlayList.DailyPlaylist | forceResume)
                {
                    // A daily playlist is kept across slot changes unless the resume is forced;
                    // both operands of the | are plain booleans, so it acts like ||.
                    LoadPlaylist(settings, database, general, ref history, rules, energyMap); 
                }

                OverrideProfile = ProfileOverrideType.Profile;                
                ResumeProfileType = ProfileResumeType.TimeSlot;
                return true;
            }
            catch (System.Exception ex)
            {
                LogWriter.WriteLine(settings.Index, "CheckIfTimeSlotChanged " + ex.Message, LogMode.Error, SourceThread.Player);
                return false;
            }
        }

        /// <summary>
        /// Visual-timetable version: any profile id change or forceResume switches the slot,
        /// reloads visuals and resets the override and resume rule; there is no daily-playlist
        /// exception.
        /// </summary>
        public bool CheckIfTimeSlotChanged(ChannelConfiguration settings, IDataSource database, bool forceResume, ITriggers rules)
        {
            try
            {
                ProfileItem profileItem = CurrentTimeTable.CurrentProfile(false);

                if ((profileItem.ProfileId != CurrentTimeSlot.ProfileId) | forceResume)
                {
                    CurrentTimeSlot = profileItem;               
                    LoadPlaylist(settings, database, rules);

                    OverrideProfile = ProfileOverrideType.Profile;
                    ResumeProfileType = ProfileResumeType.TimeSlot;
                    return true;
                }
                return false;
            }
            catch (System.Exception ex)
            {
                LogWriter.WriteLine(settings.Index, "CheckIfTimeSlotChanged " + ex.Message, LogMode.Error, SourceThread.Player);
                return false;
            }
        }

        /// <summary>
        /// Triggered after item has finished playing
        /// </summary>
        public bool CheckTimeSlotChanged(ChannelConfiguration settings, IDataSource database, bool forceResume, GeneralSettings general, ref PlayHistory history, ITriggers rules, EnergyMapper energyMap)
        {
            // Runs after each item. A repeating list is reshuffled and restarted at its end; a
            // non-repeating list that has run out forces a timetable resume. Otherwise the resume
            // rule decides whether the timetable reloads.
            try
            {
                //don't check after a music select item started playing
                if (this.PlayList.RepeatPlaylist)
                {
                    // The nested if has no braces, so the end check runs only when PlayIndex is
                    // not -1. With 10 items, PlayIndex 8 leaves the list alone, while PlayIndex 9
                    // gives 10 < 10 false and the list is reshuffled and restarted.
                    if(-1 != PlayList.PlayIndex) //ignore instant refresh of profile
                    if (PlayList.PlayIndex + 1 < PlayList.Items.Count)
                    {
                        //dont reshuffle a playlist unless we've finished
                    }
                    else
                    {
                        //create new playlist and load
                        if (PlayList.ShufflePlaylist)
                        {
                            // Collision depths must be smaller than the list; with 5 items and an
                            // artist depth of 5 the list is shuffled with both depths set to 0
                            // instead.
                            if (PlayList.Items.Count > settings.ArtistCollisionDepth && PlayList.Items.Count > settings.TrackCollisionDepth)
                            {
                                //shuffle
                                LogWriter.WriteLine(settings.Index, "End of Playlist, Shuffling Playlist.", LogMode.Information, SourceThread.Player);
                                PlayList.Items = PlayList.ShuffleArray(settings.Index, PlayList.Items, settings.ArtistCollisionDepth, settings.TrackCollisionDepth, settings.EvenChristmas, settings.InsertRatioAudio);
                            }
                            else
                            {
                                //shuffle
                                LogWriter.WriteLine(settings.Index, "End of Playlist, Artist or Track Collision is greater than playlist, disabling for shuffle.", LogMode.Information, SourceThread.Player);
                                PlayList.Items = PlayList.ShuffleArray(settings.Index, PlayList.Items, 0, 0, settings.EvenChristmas, settings.InsertRatioAudio);
                            }
                        }

                        // Resets to -1, the value the rest of this class treats as not yet started
                        // (Playing reads it as index 0); the method then goes on to the resume
                        // checks below.
                        PlayList.PlayIndex = -1;
                    }
                }
                else
                {
                    //dont reload the timetable while a daily playlist is active
                    if (PlayList.Items.Count == 0 || PlayList.PlayIndex != -1)//ignore instant refresh of profile  
                    if (PlayList.PlayIndex + 1 < PlayList.Items.Count)
                    {
                        //dont resume timetable after a ynp or select item has played and playlist is still active
                    }
                    else
                    {
                        //force playlist resume as play index out of bounds
                        LogWriter.WriteLine(settings.Index, "End of Playlist, PlayIndex: "+PlayList.PlayIndex.ToString()+" Items: "+PlayList.Items.Count.ToString()+" resuming timetable forced.", LogMode.Information, SourceThread.Player);
                        // Reached when the list is empty, or when PlayIndex is not -1 and is on
                        // the last item or beyond it. An empty list gives 0 < 0 false, and 10
                        // items at index 9 give 10 < 10 false; both force a resume of the
                        // timetable.
                        return CheckIfTimeSlotChanged(settings, database, true, general, ref history, rules, energyMap);
                    }
                }

                //if override then dont resume timetable after item has played
                switch (OverrideProfile)
                {
                    // Each override value listed here shares the same resume logic; any
                    // OverrideProfile value not listed reaches the final return false.
                    case ProfileOverrideType.UserEvent:
                    case ProfileOverrideType.User:
                    case ProfileOverrideType.Profile:
                    case ProfileOverrideType.PlayAdminProfile:
                    case ProfileOverrideType.None:
                        switch (ResumeProfileType)
                        {
                            case ProfileResumeType.Day:
                            // Day and Never never resume here; only the end-of-list forced resume
                            // above can bring the timetable back.
                            case ProfileResumeType.Never:
                                break;

                            case ProfileResumeType.Time:
                               // Only times of day are compared, so a resume time of "18:00:00"
                               // triggers a forced reload at any check from 18:00:00 onward. A
                               // string that cannot be parsed throws, which is logged and gives
                               // false.
                               if (System.DateTime.Now.TimeOfDay >= System.Convert.ToDateTime(ProfileResumeTime).TimeOfDay)
                                {
                                    LogWriter.WriteLine(settings.Index, "Resume time reached, loading timetable.", LogMode.Information, SourceThread.Player);
                                    return CheckIfTimeSlotChanged(settings, database, true, general, ref history, rules, energyMap);
                                }
                                else
                                {
                                    return false;
                                }

                            case ProfileResumeType.TimeSlot:
                                // The caller's forceResume is passed on, so without it the
                                // playlist is rebuilt only when the timetable's slot has changed.
                                return CheckIfTimeSlotChanged(settings, database, forceResume, general, ref history, rules, energyMap);
                        }
                        break;
                }
                
                return false;
            }
            catch (System.Exception ex)
            {
                LogWriter.WriteLine(settings.Index, "CheckTimeSlotChanged "+ex.Message, LogMode.Error, SourceThread.Player);
                return false;
            }
        }

        /// <summary>
        /// Finds the playing item in the playlist
        /// </summary>
        public PlayItem Playing(int buffer, long timeNowInSeconds)
        {
            // Finds the item whose scheduled window contains timeNowInSeconds, starting from the
            // stored PlayIndex, and records its index and seek offset. A missing or empty playlist
            // returns this placeholder, and -1 is read as index 0.
            var failedItem = new PlayItem() { Artist = "Error", Title = "Error" };

            if (PlayList == null)
            {
                return failedItem;
            }

            if (PlayList.Count == 0)
            {
                return failedItem;
            }

            if (PlayList.PlayIndex == -1)
            {
                PlayList.PlayIndex = 0;
            }

            try
            {
                // The loop stops one item before the end so that playIndex + 1 is always a valid
                // index; the last item is never tested, and with a single item the loop does not
                // run.
                for (int playIndex = PlayList.PlayIndex; playIndex < PlayList.Items.Count - 1; playIndex++)
                {
                    CurrentItem = PlayList.Items[playIndex];

                    NextItem = new PlayItem();

                    if (playIndex < PlayList.Items.Count)
                    {
                        NextItem = PlayList.Items.Count > 1 ? PlayList.Items[playIndex + 1] : new PlayItem();
                    }
                    else
                    {
                        return CurrentItem;
                    }

                    // Both ends of the window are moved earlier by buffer. Example: play time
                    // 1000, next 1180, buffer 5, now 1100 gives 995 <= 1100 <= 1175, a match with
                    // Seek 100.
                    if (timeNowInSeconds >= CurrentItem.PlayTimeInSeconds - buffer && timeNowInSeconds <= NextItem.PlayTimeInSeconds - buffer)
                    {
                        PlayList.PlayIndex = playIndex;
                        // Math.Abs keeps Seek positive when now falls inside the buffer before the
                        // scheduled start: now 997 against a start of 1000 gives 3.
                        CurrentItem.Seek = (int)Math.Abs(timeNowInSeconds - CurrentItem.PlayTimeInSeconds);
                        return CurrentItem;
                    }

                }

                // With no match, the item at the stored index is returned without a new Seek,
                // while CurrentItem is left at the last item the loop tested.
                if (PlayList.PlayIndex < PlayList.Items.Count)
                {
                    return PlayList.Items[PlayList.PlayIndex];
                }

                return failedItem;
            }
            catch (System.Exception ex)
            {
                LogWriter.WriteLine(1, "Playing " + ex.Message, LogMode.Verbose, SourceThread.Player);
                return failedItem;
            }
        }

        /// <summary>
        /// Compares the current time of day with the item's end time, both converted to seconds by
        /// the same helper. Returns true when there is no current item or on an error, so the
        /// caller goes on to the next visual.
        /// </summary>
        public bool IsVisualFinished(ChannelConfiguration settings)
        {
            try
            {
                if (CurrentItem == null) {
                    return true;
                }

                var nowHour = TimeUtils.FormatToSeconds(System.DateTime.Now.ToString("HH:mm:ss"));
                var endHour = TimeUtils.FormatToSeconds(CurrentItem.EndTime24Hrs);

                if (nowHour >= endHour)
                {
                    LogWriter.WriteLine(settings.Index, "IsVisualFinished " + CurrentItem.FileName, LogMode.Verbose, SourceThread.Player);
                    return true;
                }

                return false;
            }
            catch (System.Exception ex)
            {
                LogWriter.WriteLine(settings.Index, "IsVisualFinished "+ex.Message, LogMode.Error, SourceThread.Player);
                return true;
            }
        }
    }
}
