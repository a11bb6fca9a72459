/*
 * Reads a channel's SQLite library file and maps its rows into timetables, playlists, adverts,
 * visuals, interrupts, style, era and BPM lists, and energy band counts. Each query checks the
 * shared connection, opens it if needed, attaches the shared command, sets the SQL text, and reads
 * rows. A finally block then calls Disconnect, which swaps in fresh connection and command
 * objects. Row mapping goes through the Read* helpers and the LoadPlayItem family, which swallow
 * column failures so partly filled items still come back. Failures are logged against ChannelIndex
 * and returned as null, -1, 0 or a partial or empty list, depending on the method.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using Torrino.Shared.Downloader;
using Torrino.Shared.Logging;
using Torrino.Shared.Player;
using Torrino.Shared.Player.Trigger;
using Torrino.Shared.Utilities;
using Mono.Data.Sqlite;


namespace Torrino.Shared.Database
{
    /// <summary>
    /// Reads the channel's SQLite library file. Every public query opens a connection, runs, and
    /// then closes and discards the connection in its finally block, so no connection stays open
    /// between calls. The one connection and command are shared fields, so two queries must not run
    /// at the same time on one instance.
    /// </summary>
    public class SqliteDatabase : IDataSource, IDisposable
    {
        /// <summary>
        /// Leaves DataSource null and ChannelIndex 0, so Init must run before the first query for
        /// the connection string to name a file.
        /// </summary>
        public SqliteDatabase()
        {
        }
        

        /// <summary>
        /// Same as the parameterless constructor followed by Init. Nothing touches the file until
        /// the first query calls Connect.
        /// </summary>
        public SqliteDatabase(int channelIndex, string dataSource)
        {
            Init(channelIndex, dataSource);
        }


        /// <summary>
        /// Sets only the file path and channel. The connection is opened lazily by each query.
        /// </summary>
        public void Init(int channelIndex, string dataSource)
        {
            // No check is made on the path here. Any problem with it first shows up when a query
            // calls Connect and Open runs.
            DataSource = dataSource;
            ChannelIndex = channelIndex;
        }

        // Public implementation of Dispose pattern callable by consumers.
        public void Dispose()
        {
            // Disposes the shared connection and command. No finalizer runs afterwards.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// ChannelIndex is read only to tag log lines written by this class. It does not select or
        /// filter any data inside the file.
        /// </summary>
        public int ChannelIndex { set; get; }

        /// <summary>
        /// Connect reads DataSource afresh on every call, so changing it between queries makes the
        /// next query use the new file.
        /// </summary>
        public string DataSource { get; set; }

        /// <summary>
        /// Called with false, it releases nothing and returns at once. No finalizer is declared
        /// that would make that call, so only Dispose() reaches the release path.
        /// </summary>
        public void Dispose(bool disposing)
        {
            if (!disposing) return;
            // Dispose managed resources.
            _dbConnection?.Dispose();
            // Disconnect swaps these fields for new objects after each query, so this disposes
            // whichever connection and command pair is current at the time.
            _dbCommand?.Dispose();
        }

        /// <summary>
        /// Both fields start as unconfigured objects. Connect supplies the connection string, and
        /// each query points the command at the connection, so neither is usable until a query sets
        /// them up.
        /// </summary>
        private SqliteConnection _dbConnection = new SqliteConnection();
        /// <summary>
        /// Parameters added by PlaylistId, PlaylistCount, ProfileCount and ProfileRefs stay on this
        /// command object until Disconnect replaces it or another parameterised query calls
        /// Parameters.Clear.
        /// </summary>
        private SqliteCommand _dbCommand = new SqliteCommand();

        /// <summary>
        /// Returns false on failure after logging. Most callers ignore the result and let
        /// ExecuteReader fail instead.
        /// </summary>
        private bool Connect()
        {
            try
            {
                // The connection string is rebuilt from DataSource on every call, so a changed
                // path takes effect here.
                _dbConnection.ConnectionString = "Data Source=" + DataSource;
                // Open is where an unusable path first fails. The exception is caught below,
                // logged, and turned into a false return.
                _dbConnection.Open();
                return true;
            }
            catch (Exception e)
            {
                // The full exception text, with its stack trace, goes to the Player log stream
                // tagged with this channel.
                LogWriter.WriteLine(ChannelIndex,"Database Error Connect() " + e, LogMode.Error, SourceThread.Player);
                return false;
            }
        }

        /// <summary>
        /// Ends every query method's work from its finally block. The reader that each query opened
        /// is disposed by its using block or Read* helper first, so the connection is not closed
        /// while that reader is still reading.
        /// </summary>
        private void Disconnect()
        {
            try
            {
                // When the connection is already closed, nothing is disposed or recreated. After a
                // failed Connect, the same connection object is reused on the next call.
                if (_dbConnection.State != ConnectionState.Closed)
                {
                    // The command is disposed before the connection it points at, and both are
                    // replaced together below so the two fields stay a matched pair.
                    _dbCommand?.Dispose();
                    _dbConnection?.Close();
                    
                    _dbConnection?.Dispose();
                    // Clears every pooled SQLite connection in the process, not just this
                    // channel's, so the next Connect starts on a new underlying handle.
                    SqliteConnection.ClearAllPools();
                    
                    // Fresh objects replace the disposed ones because every query method
                    // dereferences both fields without a null check.
                    _dbConnection = new SqliteConnection();
                    _dbCommand = new SqliteCommand();
                }
            }
            catch (Exception e)
            {
                // Disconnect runs from finally blocks, so this only logs. The caller's return
                // value has already been decided and is not changed by a teardown failure.
                LogWriter.WriteLine(ChannelIndex, "Database Error Disconnect() " + e, LogMode.Error, SourceThread.Player);
                // The fields are recreated on failure as well, so one bad Disconnect does not
                // leave later calls holding disposed objects.
                _dbConnection = new SqliteConnection();
                _dbCommand = new SqliteCommand();
            }
        }


        /// <summary>
        /// Placeholder tokens are spliced into SQL text with string Replace, not bound as
        /// parameters. Each must match the query text exactly. For example, ###PARAMS### inside
        /// '%###PARAMS###%' in LoadArtist becomes '%rock%' for the argument rock.
        /// </summary>
        private const string BpmParameterLow = "###PARAMSLOW###";
        private const string BpmParameterHigh = "###PARAMSHIGH###";
        /// <summary>
        /// Despite its name, IntParameter also carries text values such as artist, era, genre,
        /// title and reference, after ConvertStringToVarChar2 has trimmed them and doubled their
        /// quotes.
        /// </summary>
        private const string IntParameter = "###PARAMS###";
        /// <summary>
        /// In both advert queries, the from and to tokens are replaced with the same text, today's
        /// date followed by 00:00:00.
        /// </summary>
        private const string DateFromParameter = "###DATEFROMTODAY###";
        private const string DateToParameter = "###DATETOTODAY###";

        
        /// <summary>
        /// Looks up the playlist id stored for one date. The date string is bound as a parameter
        /// and compared as text, so it must be written exactly as playlistdate values are stored.
        /// Any miss or error gives -1, which the log lines report as normal generation.
        /// </summary>
        public int PlaylistId(string dateRequired)
        {
            var sqlCommand = "SELECT daily_playlist.playlistid FROM daily_playlist WHERE daily_playlist.playlistdate = @playlistDate";

            try
            {
                if (_dbConnection.State != ConnectionState.Open)
                {
                    // Only this method gives up early when Connect fails. The other queries carry
                    // on, fail at ExecuteReader, and return their error value from the catch.
                    if (!Connect()) return -1;
                }

                
                // Clearing first keeps parameters left on a reused command by an earlier query
                // from being bound here alongside @playlistDate.
                _dbCommand.Parameters.Clear();
                _dbCommand.Parameters.Add(new SqliteParameter("@playlistDate", dateRequired));
                _dbCommand.Connection = _dbConnection;
                _dbCommand.CommandText = sqlCommand;

                // The using block disposes the reader before finally runs Disconnect, so the
                // connection is never closed under a reader that is still open.
                using (SqliteDataReader dbReader = _dbCommand.ExecuteReader())
                {
                    // Only the first row is used, so if several rows share the date the rest are
                    // ignored. A NULL playlistid becomes an empty string, because DBNull's
                    // ToString returns empty, and then takes the -1 branch below.
                    var dailyId = dbReader.Read() ? dbReader["playlistid"].ToString() : null;

                    // No row, or a NULL or empty playlistid, returns -1.
                    if (string.IsNullOrEmpty(dailyId))
                    {
                        LogWriter.WriteLine(ChannelIndex,"Database using normal generation.", LogMode.Information, SourceThread.Player);
                        return -1;
                    }

                    // For example, text "12" gives 12. Text "12a" throws FormatException and is
                    // reported as normal generation, while a value above int.MaxValue throws
                    // OverflowException, which falls through to the general catch and is logged as
                    // an error.
                    return Convert.ToInt32(dailyId);
                }
            }
            catch (InvalidOperationException)
            {
                // InvalidOperationException and FormatException are logged at Information level as
                // a fallback. Every other exception is logged as an error with its full text, and
                // all paths return -1.
                LogWriter.WriteLine(ChannelIndex,"Database using normal generation.", LogMode.Information, SourceThread.Player);
                return -1;
            }
            catch (FormatException)
            {
                LogWriter.WriteLine(ChannelIndex,"Database using normal generation.", LogMode.Information, SourceThread.Player);
                return -1;
            }
            catch (Exception e)
            {
                LogWriter.WriteLine(ChannelIndex,"Database Error DailyPlaylistId() " + e, LogMode.Error, SourceThread.Player);
                return -1;
            }
            finally
            {
                // Runs on every path, including the early returns inside the using block, so the
                // connection is torn down even when -1 is returned.
                Disconnect();
            }
        }

        
        /// <summary>
        /// Builds one day's timetable for a profile type. It reads every profile row of the
        /// matching PROFILETYPE_ID and keeps those valid on the date's weekday that start on or
        /// before the date. It then collapses them to the latest StartDate, orders them by time of
        /// day, and lets FormatTimeTable set end times and durations. Any failure, including one
        /// unreadable row, returns null.
        /// </summary>
        public List<ProfileItem> LoadTimeTable(ProfileType id, DateTime date)
        {
            const string sqlPlaylistCommand =
                "SELECT * FROM PROFILE WHERE PROFILETYPE_ID = 1";

            const string sqlVisualsAllCommand =
                "SELECT * FROM PROFILE WHERE PROFILETYPE_ID = 6";

            const string sqlVisualsCommand =
                "SELECT * FROM PROFILE WHERE PROFILETYPE_ID = 7";

            const string sqlEventCommand =
                "SELECT * FROM PROFILE WHERE PROFILETYPE_ID = 3";

            try
            {
                if (_dbConnection.State != ConnectionState.Open)
                {
                    Connect();
                }

                //check type
                _dbCommand.Connection = _dbConnection;

                // Music reads PROFILETYPE_ID 1 rows, Events 3, PrimaryVisuals 6 and
                // SecondaryVisuals 7. These are the same 6 and 7 values that LoadVisuals pairs
                // with its two schedule types.
                switch (id)
                {
                    case ProfileType.Music:
                        _dbCommand.CommandText = sqlPlaylistCommand;
                        break;
                    case ProfileType.Events:
                        _dbCommand.CommandText = sqlEventCommand;
                        break;
                    case ProfileType.PrimaryVisuals:
                        _dbCommand.CommandText = sqlVisualsAllCommand;
                        break;
                    case ProfileType.SecondaryVisuals:
                        _dbCommand.CommandText = sqlVisualsCommand;
                        break;
                }

                // Invariant: every kept profile shares one StartDate, the latest among rows
                // accepted so far. Example: rows starting on day 1 at 08:00 and 12:00, then a row
                // on day 5 at 09:00, end with only the day 5 row. If the day 5 row comes first,
                // the later day 1 rows fail the Exists test.
                var playProfiles = new List<ProfileItem>();

                using (SqliteDataReader dbReader = _dbCommand.ExecuteReader())
                {
                    while (dbReader.Read())
                    {
                        // LoadProfileItem returns null on a bad row. AddProfile then throws on it,
                        // and the whole timetable becomes null through the catch below.
                        ProfileItem play = LoadProfileItem(dbReader);
                        
                        // Exists rejects a row only when a kept profile starts strictly later. An
                        // equal StartDate is accepted, which is how several time slots on the same
                        // start date end up side by side.
                        if (AddProfile(play,date) && !playProfiles.Exists(p => p.StartDate > play.StartDate))
                        {
                            LogWriter.WriteLine(ChannelIndex,"Adding profile " + play.StartDate.ToString("dd/MM/yyy") + " " + play.StartTime.ToString("HH:mm:ss") + " " + play.PlaylistName, LogMode.Information, SourceThread.Player);
                            // Because the new item's date is the latest among those kept, the
                            // removal loop below never removes the item just added.
                            playProfiles.Add(play);

                            // Once a profile is accepted, every already-kept profile with an
                            // earlier StartDate is dropped, so the newest dated set replaces older
                            // ones, and an older row read after a newer one is not kept.
                            // Decrementing i revisits the slot the removed item's successor
                            // moved into.
                            for (var i = 0; i < playProfiles.Count; i++)
                            {
                                ProfileItem item = playProfiles[i];
                                if (item.StartDate < play.StartDate)
                                {
                                    playProfiles.Remove(item);
                                    i--;
                                    LogWriter.WriteLine(ChannelIndex,"Removing " + item.StartDate.ToString("dd/MM/yyy") + " " + item.StartTime.ToString("HH:mm:ss") + " - " + item.PlaylistName, LogMode.Information, SourceThread.Player);
                                }
                            }
                        }
                    }
                }

                // The sort uses only TimeOfDay, so StartTime values carrying different dates still
                // order by clock time. FormatTimeTable relies on this order to chain each slot's
                // end to the next slot's start.
                playProfiles.Sort((a, b) => a.StartTime.TimeOfDay.CompareTo(b.StartTime.TimeOfDay));

                return FormatTimeTable(playProfiles);
            }
            catch (Exception e)
            {
                LogWriter.WriteLine(ChannelIndex,"Database Error LoadProfile() " + e, LogMode.Error, SourceThread.Player);
                return null;
            }
            finally
            {
                Disconnect();
            }
        }


        /// <summary>
        /// Sets each item's Index, EndTime and duration from its position in the list. Each item
        /// runs until the next one starts, and the last runs to the end of today.
        /// </summary>
        private List<ProfileItem> FormatTimeTable(List<ProfileItem> items)
        {
            try
            {
                var newItems = new List<ProfileItem>();

                for (var i = 0; i < items.Count; i++)
                {
                    var item = items[i];
                    // Index is the slot's position after sorting, so the earliest slot of the day
                    // gets 0.
                    item.Index = i;
                    // The last slot's end is taken from DateTime.Today, not from the date passed
                    // to LoadTimeTable. Only its time of day feeds the duration below, so the
                    // difference does not change the seconds.
                    if (i == items.Count - 1)
                    {
                        // The last slot ends at 23:59:59 today. For example, a start of 22:00:00
                        // gives 7199 seconds.
                        item.EndTime = DateTime.Today.AddDays(1).AddSeconds(-1);
                    }
                    else
                    {
                        // EndTime takes the next item's StartTime, so the list must already be in
                        // start-time order. For example, 08:00:00 followed by 12:30:00 gives 16200
                        // seconds.
                        item.EndTime = items[i + 1].StartTime;
                    }

                    // Only the time of day is compared, so the dates on StartTime and EndTime do
                    // not affect the duration.
                    item.DurationInSeconds = TimeUtils.FormatToSeconds(item.EndTime.ToString("HH:mm:ss")) - TimeUtils.FormatToSeconds(item.StartTime.ToString("HH:mm:ss"));
                    newItems.Add(item);
                }

                return newItems;
            }
            catch (Exception e)
            {
                LogWriter.WriteLine(ChannelIndex,"Database FormatTimeTable " + e, LogMode.Error, SourceThread.Player);
                // If formatting fails part way, the input list is returned with some items already
                // changed.
                return items;
            }
        }

        /// <summary>
        /// A profile qualifies when the weekday of the given date is flagged valid and its
        /// StartDate is on or before that date.
        /// </summary>
        private bool AddProfile(ProfileItem profile, DateTime date)
        {
            var dateConfirm = date;        // Copy the actual date

            // Only the weekday of the given date is tested against the profile's seven day flags.
            // The time of day plays no part in this check.
            var today = dateConfirm.DayOfWeek;

            if (
                TimeUtils.ValidToday(today, profile.ValidMonday, profile.ValidTuesday, profile.ValidWednesday,
                                     profile.ValidThursday, profile.ValidFriday, profile.ValidSaturday,
                                     profile.ValidSunday))
            {

                // A profile dated after the given date is not yet in force, and an equal value
                // counts as started. The comparison includes time of day, so a StartDate at 09:00
                // is rejected for a date of 08:00 on the same day.
                if (profile.StartDate <= date)
                {
                    if (profile.StartDate >= default(DateTime))
                    {
                            return true;
                    }
                }
            }

            return false;
        }


        /// <summary>
        /// Loads one daily playlist's items, joined to library rows by file name and ordered by
        /// playtime. Items are mapped by the timed reader, so PLAYTIME is required on each row.
        /// Rows whose file name did not load are dropped, and any error returns null.
        /// </summary>
        public List<PlayItem> LoadPlaylist(int playlistId)
        {
            const string sqlCommand = "SELECT * FROM daily_playlist_item INNER JOIN library ON(daily_playlist_item.playitem = library.filename) WHERE daily_playlist_item.playlistid = '###PARAMS###' ORDER BY daily_playlist_item.playtime";

            try
            {
                if (_dbConnection.State != ConnectionState.Open)
                {
                    Connect();
                }

                _dbCommand.Connection = _dbConnection;
                // An int contains no quotes to escape, so its plain ToString is spliced in. A
                // playlistId of 7 yields playlistid = '7' in the WHERE clause.
                _dbCommand.CommandText = sqlCommand.Replace(IntParameter, playlistId.ToString());

                // ReadTimedItems takes the reader and disposes it when done, before this method's
                // finally disconnects.
                return ReadTimedItems(_dbCommand.ExecuteReader());
            }
            catch (Exception e)
            {
                LogWriter.WriteLine(ChannelIndex,"Database Error LoadPlaylist " + e, LogMode.Error, SourceThread.Player);
                return null;
            }
            finally
            {
                Disconnect();
            }
        }


        /// <summary>
        /// Returns the path, length, style id and hash of every track in event playlists, ordered
        /// by profile. On failure the log line reads LoadPlaylist, so search for that text when
        /// tracing errors from this method.
        /// </summary>
        public List<TrackInfo> LoadEventTracks()
        {

            const string sqlCommand = "SELECT * FROM PLAYLIST INNER JOIN LIBRARY ON(PLAYLIST.TRACK_ID = LIBRARY.TRACK_ID) WHERE(PROFILETYPE_ID = 3) ORDER BY PROFILE_ID ASC";
            try
            {
                if (_dbConnection.State != ConnectionState.Open)
                {
                    Connect();
                }

                _dbCommand.Connection = _dbConnection;
                _dbCommand.CommandText = sqlCommand;

                return ReadTrackItems(_dbCommand.ExecuteReader());
            }
            catch (Exception e)
            {
                LogWriter.WriteLine(ChannelIndex,"Database Error LoadPlaylist " + e, LogMode.Error, SourceThread.Player);
                return null;
            }
            finally
            {
                Disconnect();
            }
        }


        /// <summary>
        /// Loads a profile's tracks as PlayItems. profileId and playOrderId are concatenated into
        /// the SQL as numbers, so profile 12 with play order 2 yields PLAYORDER_ID = 2 AND
        /// PROFILE_ID = 12. Event profiles are always loaded whole.
        /// </summary>
        public List<PlayItem> LoadPlaylist(int profileId, ProfileType profileTypeId, bool distinct, int playOrderId)
        {
            const string sqlCommand = "SELECT * FROM PLAYLIST INNER JOIN LIBRARY ON (PLAYLIST.TRACK_ID = LIBRARY.TRACK_ID) ";

            try
            {
                if (_dbConnection.State != ConnectionState.Open)
                {
                    Connect();
                }

                _dbCommand.Connection = _dbConnection;
                
                //music playlists are so shuffle can happen
                
                if (profileTypeId == ProfileType.Music)
                {
                    // A playOrderId of 0 means every play order of the profile.
                    if (playOrderId == 0)
                    {
                        _dbCommand.CommandText = sqlCommand + "WHERE (PROFILETYPE_ID = 1) AND (PLAYLIST.PROFILE_ID = " + profileId + ")";
                    }
                    else
                    {
                        _dbCommand.CommandText = sqlCommand + "WHERE (PROFILETYPE_ID = 1) AND (PLAYLIST.PLAYORDER_ID = " + playOrderId + ") AND (PLAYLIST.PROFILE_ID = " + profileId + ")";
                    }

                }
                else if (profileTypeId == ProfileType.Events) //else, events are in playlist order not shuffled.
                {
                    _dbCommand.CommandText = sqlCommand + "WHERE (PROFILETYPE_ID = 3) AND (PLAYLIST.PROFILE_ID = " + profileId + ")";
                }

                // Neither query has an ORDER BY, so rows arrive in whatever order SQLite returns,
                // and Index numbers them in that order. scheduled is false, so day flags and
                // PLAYTIME are not read.
                return ReadPlayItems(_dbCommand.ExecuteReader(), false, null);
            }
            catch (Exception e)
            {
                LogWriter.WriteLine(ChannelIndex,"Database Error LoadPlaylist " + e, LogMode.Error, SourceThread.Player);
                return null;
            }
            finally
            {
                Disconnect();
            }
        }

        /// <summary>
        /// Same selection as the profile overload of LoadPlaylist, but only the REFERENCE column is
        /// read, giving plain reference strings. A NULL reference makes ReadReference fail, and the
        /// result is null.
        /// </summary>
        public List<string> LoadReferencePlaylist(int profileId, ProfileType profileTypeId, bool distinct, int playOrderId)
        {
            const string sqlCommand = "SELECT REFERENCE FROM PLAYLIST INNER JOIN LIBRARY ON (PLAYLIST.TRACK_ID = LIBRARY.TRACK_ID) ";

            try
            {
                if (_dbConnection.State != ConnectionState.Open)
                {
                    Connect();
                }

                _dbCommand.Connection = _dbConnection;

                //music playlists are so shuffle can happen

                if (profileTypeId == ProfileType.Music)
                {
                    // Same play-order rule as the PlayItem overload: 0 selects every play order of
                    // the profile, and any other value narrows to that one.
                    if (playOrderId == 0)
                    {
                        _dbCommand.CommandText = sqlCommand + "WHERE (PROFILETYPE_ID = 1) AND (PLAYLIST.PROFILE_ID = " + profileId + ")";
                    }
                    else
                    {
                        _dbCommand.CommandText = sqlCommand + "WHERE (PROFILETYPE_ID = 1) AND (PLAYLIST.PLAYORDER_ID = " + playOrderId + ") AND (PLAYLIST.PROFILE_ID = " + profileId + ")";
                    }

                }
                else if (profileTypeId == ProfileType.Events) //else, events are in playlist order not shuffled.
                {
                    _dbCommand.CommandText = sqlCommand + "WHERE (PROFILETYPE_ID = 3) AND (PLAYLIST.PROFILE_ID = " + profileId + ")";
                }

                return ReadReference(_dbCommand.ExecuteReader());
            }
            catch (Exception e)
            {
                LogWriter.WriteLine(ChannelIndex,"Database Error LoadPlaylist " + e, LogMode.Error, SourceThread.Player);
                return null;
            }
            finally
            {
                Disconnect();
            }
        }

        
        /// <summary>
        /// Loads today's untimed advert schedule rows with their library data, attaching each
        /// item's trigger rule when rules is given. The join is on FILENAME, so one schedule row
        /// yields one item for each library row with that file name.
        /// </summary>
        public List<PlayItem> LoadAdverts(ITriggers rules)
        {
            // Untimed adverts only. Schedule types 3 and 5 are the visual schedules loaded by
            // LoadVisuals.
            const string sqlCommand = "SELECT * FROM ADVERT_SCHEDULE INNER JOIN LIBRARY ON (ADVERT_SCHEDULE.FILENAME = LIBRARY.FILENAME) WHERE VALIDFROM <= '###DATEFROMTODAY###' AND VALIDTO >= '###DATETOTODAY###' AND SCHEDULETYPEID <> 3 AND ADVERT_SCHEDULE.SCHEDULETYPEID <> 5 AND TIMED = 0  ORDER BY PLAYTIME, TIMED DESC ";

            try
            {
                if (_dbConnection.State != ConnectionState.Open)
                {
                    Connect();
                }

                _dbCommand.Connection = _dbConnection;
                // Both placeholders are set to today at midnight, so an advert is included only
                // when its VALIDFROM..VALIDTO range covers today. The literal "yyyy-MM-dd
                // 00:00:00" text is compared as a string against the stored values.
                _dbCommand.CommandText = sqlCommand.Replace(DateFromParameter, DateTime.Now.ToString("yyyy-MM-dd") + " 00:00:00").Replace(DateToParameter, DateTime.Now.ToString("yyyy-MM-dd") + " 00:00:00");
                // parse music from advert_schedule table + within todays date boundary
                return ReadPlayItems(_dbCommand.ExecuteReader(), true, rules);
            }
            catch (Exception e)
            {
                LogWriter.WriteLine(ChannelIndex,"Database Error LoadAdverts " + e, LogMode.Error, SourceThread.Player);
                return null;
            }
            finally
            {
                Disconnect();
            }
        }

        
        public List<PlayItem> LoadTimedAdverts()
        {
            // Same as LoadAdverts but for TIMED = 1 rows, and no trigger rules are attached.
            const string sqlCommand = "SELECT * FROM ADVERT_SCHEDULE INNER JOIN LIBRARY ON (ADVERT_SCHEDULE.FILENAME = LIBRARY.FILENAME) WHERE VALIDFROM <= '###DATEFROMTODAY###' AND VALIDTO >= '###DATETOTODAY###' AND SCHEDULETYPEID <> 3 AND ADVERT_SCHEDULE.SCHEDULETYPEID <> 5 AND TIMED = 1 ORDER BY PLAYTIME, TIMED DESC ";

            try
            {
                if (_dbConnection.State != ConnectionState.Open)
                {
                    Connect();
                }

                _dbCommand.Connection = _dbConnection;
                // Items are read with scheduled true, so day flags, PLAYTIME and TIMED come from
                // the schedule row. With rules null, HasRule is empty on every item.
                _dbCommand.CommandText = sqlCommand.Replace(DateFromParameter, DateTime.Now.ToString("yyyy-MM-dd") + " 00:00:00").Replace(DateToParameter, DateTime.Now.ToString("yyyy-MM-dd") + " 00:00:00");
                // parse music from advert_schedule table + within todays date boundary
                return ReadPlayItems(_dbCommand.ExecuteReader(), true, null);
            }
            catch (Exception e)
            {
                LogWriter.WriteLine(ChannelIndex,"Database Error LoadAdverts " + e, LogMode.Error, SourceThread.Player);
                return null;
            }
            finally
            {
                Disconnect();
            }
        }

        /// <summary>
        /// Loads visual schedule items, either the whole pool of video schedules or one profile's
        /// list ordered by ORDERINDEX. Unlike the other queries, a failure here is not logged,
        /// because the bare catch simply returns null.
        /// </summary>
        public List<PlayItem> LoadVisuals(ProfileType visualType, int profileId, ITriggers rules)
        {
            // This query has no ORDER BY, unlike the two profile queries below, which order by
            // ORDERINDEX.
            const string sqlPrimaryCommand = "SELECT * FROM ADVERT_SCHEDULE INNER JOIN LIBRARY ON (ADVERT_SCHEDULE.FILENAME = LIBRARY.FILENAME) INNER JOIN MEDIATYPE ON (LIBRARY.MEDIATYPE_ID = MEDIATYPE.MEDIATYPE_ID)" +
                                       "WHERE (MEDIATYPE.MEDIATYPE_ID = 3) AND (ADVERT_SCHEDULE.SCHEDULETYPEID = 3)";   // parse videos from mediatype table with the 3 profile specified

            const string sqlVisualProfileCommand = "SELECT * FROM PROFILE INNER JOIN ADVERT_SCHEDULE ON (PROFILE.PROFILE_ID = ADVERT_SCHEDULE.SCHEDULE_ID) INNER JOIN LIBRARY ON (ADVERT_SCHEDULE.FILENAME = LIBRARY.FILENAME) WHERE (ADVERT_SCHEDULE.SCHEDULETYPEID = 3 AND PROFILE.PROFILETYPE_ID = 6 AND PROFILE.PROFILE_ID = ###PARAMS###) ORDER BY ADVERT_SCHEDULE.ORDERINDEX";

            const string sqlSecondaryVisualProfileCommand = "SELECT * FROM PROFILE INNER JOIN ADVERT_SCHEDULE ON (PROFILE.PROFILE_ID = ADVERT_SCHEDULE.SCHEDULE_ID) INNER JOIN LIBRARY ON (ADVERT_SCHEDULE.FILENAME = LIBRARY.FILENAME) WHERE (ADVERT_SCHEDULE.SCHEDULETYPEID = 5 AND PROFILE.PROFILETYPE_ID = 7 AND PROFILE.PROFILE_ID = ###PARAMS###) ORDER BY ADVERT_SCHEDULE.ORDERINDEX";

            try
            {
                if (_dbConnection.State != ConnectionState.Open)
                {
                    Connect();
                }

                _dbCommand.Connection = _dbConnection;

                // A profileId of 0 returns every primary-visual video schedule, whatever
                // visualType says.
                if (profileId == 0)
                {
                    _dbCommand.CommandText = sqlPrimaryCommand;
                }
                else
                {
                    // Any type other than PrimaryVisuals takes the secondary query.
                    _dbCommand.CommandText = visualType == ProfileType.PrimaryVisuals ? sqlVisualProfileCommand.Replace(IntParameter, profileId.ToString()) : sqlSecondaryVisualProfileCommand.Replace(IntParameter, profileId.ToString());
                }

                // scheduled is true, so each item picks up the schedule row's day flags, PLAYTIME
                // and TIMED whenever those columns are present in the join.
                return ReadPlayItems(_dbCommand.ExecuteReader(), true, rules);
            }
            catch
            {
                return null;
            }
            finally
            {
                Disconnect();
            }

        }


        /// <summary>
        /// Returns library rows with MEDIATYPE_ID 2 or 7, ordered by artist. It reads rows itself
        /// instead of through ReadPlayItems, so no trigger rule is looked up and HasRule is left
        /// unset.
        /// </summary>
        public List<PlayItem> LoadDistinctAdverts()
        {
            const string sqlCommand = "SELECT DISTINCT * FROM LIBRARY WHERE(MEDIATYPE_ID = 2) OR (MEDIATYPE_ID = 7) ORDER BY ARTIST";

            try
            {
                if (_dbConnection.State != ConnectionState.Open)
                {
                    Connect();
                }

                _dbCommand.Connection = _dbConnection;
                _dbCommand.CommandText = sqlCommand;
                var items = new List<PlayItem>();

                using (SqliteDataReader dbReader = _dbCommand.ExecuteReader())
                {
                    if (dbReader != null)
                    {
                        var index = 0;
                        while (dbReader.Read())
                        {
                            // Items with no file name are skipped, and Index counts only the kept
                            // items.
                            PlayItem item = LoadPlayItemFromReader(dbReader, MusicExceptionType.Normal, null, null, 0,
                                                                   false);
                            if (!string.IsNullOrEmpty(item.FileName))
                            {
                                item.Index = index;
                                index++;
                                items.Add(item);
                            }
                        }
                    }
                    else
                    {
                        LogWriter.WriteLine(ChannelIndex,"No adverts for distinct list", LogMode.Error, SourceThread.Player);
                    }
                }

                // An empty result gives an empty list, not null. Null from this method means the
                // query itself failed.
                return items;

            }
            catch (Exception e)
            {
                LogWriter.WriteLine(ChannelIndex,"Database Error LoadLibrary() " + e, LogMode.Error, SourceThread.Player);
                return null;
            }
            finally
            {
                Disconnect();
            }
        }


        /// <summary>
        /// Shared by LoadLibrary and LoadDownloads. Ordering by MEDIATYPE_ID descending puts rows
        /// with the highest media type id first.
        /// </summary>
        private static readonly string SqlSelectDistinctTracksAndAdverts = "SELECT DISTINCT * FROM LIBRARY ORDER BY LIBRARY.MEDIATYPE_ID DESC";

        /// <summary>
        /// Loads every library row as a PlayItem with rule lookups by file name, dropping rows
        /// whose file name did not load. Returns null on any error.
        /// </summary>
        public List<PlayItem> LoadLibrary(ITriggers rules)
        {
            try
            {
                if (_dbConnection.State != ConnectionState.Open)
                {
                    Connect();
                }
                
                _dbCommand.Connection = _dbConnection;
                _dbCommand.CommandText = SqlSelectDistinctTracksAndAdverts;
                return ReadPlayItems(_dbCommand.ExecuteReader(),false,rules);

            }
            catch (Exception e)
            {
                LogWriter.WriteLine(ChannelIndex,"Database Error LoadLibrary() " + e, LogMode.Error, SourceThread.Player);
                return null;
            }
            finally
            {
                Disconnect();
            }
        }

        /// <summary>
        /// Runs the same query as LoadLibrary but maps rows to TrackInfo download entries: joined
        /// path, length, style id and hash. Returns null on any error.
        /// </summary>
        public List<TrackInfo> LoadDownloads()
        {
            try
            {
                if (_dbConnection.State != ConnectionState.Open)
                {
                    Connect();
                }

                _dbCommand.Connection = _dbConnection;
                _dbCommand.CommandText = SqlSelectDistinctTracksAndAdverts;
                return ReadTrackItems(_dbCommand.ExecuteReader());

            }
            catch (Exception e)
            {
                LogWriter.WriteLine(ChannelIndex,"Database Error LoadLibrary() " + e, LogMode.Error, SourceThread.Player);
                return null;
            }
            finally
            {
                Disconnect();
            }
        }

        /// <summary>
        /// Counts the distinct artists in a music profile's playlist, with id bound as a text
        /// parameter. Errors and an empty result both return 0, so a 0 alone does not tell them
        /// apart. Errors are logged to the Ui stream, not Player.
        /// </summary>
        public int PlaylistCount(string id)
        {
            const string sqlCommand = "SELECT COUNT(DISTINCT LIBRARY.ARTIST) AS COUNTER FROM PLAYLIST INNER JOIN LIBRARY ON(PLAYLIST.TRACK_ID = LIBRARY.TRACK_ID) WHERE(PROFILETYPE_ID = 1) AND(PLAYLIST.PROFILE_ID = @id)";

            try
            {
                if (_dbConnection.State != ConnectionState.Open)
                {
                    Connect();
                }

                _dbCommand.Parameters.Clear();
                _dbCommand.Parameters.Add(new SqliteParameter("@id", id));
                _dbCommand.Connection = _dbConnection;
                _dbCommand.CommandText = sqlCommand;

                using (var dbReader = _dbCommand.ExecuteReader())
                {
                    // Only the first row is read. A COUNT query always returns exactly one.
                    while (dbReader.Read())
                    {
                        // Convert.ToInt32 accepts the boxed integer that SQLite returns for COUNT,
                        // whatever its exact integer type.
                        return Convert.ToInt32(dbReader["COUNTER"]);
                    }
                }
                return 0;
            }
            catch (Exception e)
            {
                LogWriter.WriteLine(ChannelIndex,"Database Error RecordCount() " + e, LogMode.Error, SourceThread.Ui);
                return 0;
            }
            finally
            {
                Disconnect();
            }
        }

        /// <summary>
        /// Counts joined profile and playlist rows for one profile, so a track listed twice counts
        /// twice. As with PlaylistCount, 0 comes back both for no rows and for a failure.
        /// </summary>
        public int ProfileCount(string id)
        {
            const string sqlCommand = "SELECT COUNT(*) AS COUNTER FROM Profile INNER JOIN Playlist ON Profile.profile_id = Playlist.profile_id WHERE Profile.profile_id = @id;";

            try
            {
                if (_dbConnection.State != ConnectionState.Open)
                {
                    Connect();
                }

                _dbCommand.Parameters.Clear();
                _dbCommand.Parameters.Add(new SqliteParameter("@id", id));
                _dbCommand.Connection = _dbConnection;
                _dbCommand.CommandText = sqlCommand;

                using (var dbReader = _dbCommand.ExecuteReader())
                {
                    while (dbReader.Read())
                    {
                        return Convert.ToInt32(dbReader["COUNTER"]);
                    }
                }
                return 0;
            }
            catch (Exception e)
            {
                LogWriter.WriteLine(ChannelIndex,"Database Error RecordCount() " + e, LogMode.Error, SourceThread.Ui);
                return 0;
            }
            finally
            {
                Disconnect();
            }
        }

        /// <summary>
        /// Lists the library reference of each track in one profile's playlist, in the order SQLite
        /// returns them. On error it returns an empty list rather than null, unlike most list
        /// queries in this class.
        /// </summary>
        public List<string> ProfileRefs(string id)
        {
            const string sqlCommand = "SELECT reference FROM Profile INNER JOIN Playlist ON Profile.profile_id = Playlist.profile_id INNER JOIN library ON playlist.track_id = library.track_id WHERE Profile.profile_id = @id;";
            var refs = new List<string>();

            try
            {
                if (_dbConnection.State != ConnectionState.Open)
                {
                    Connect();
                }

                _dbCommand.Parameters.Clear();
                _dbCommand.Parameters.Add(new SqliteParameter("@id", id));
                _dbCommand.Connection = _dbConnection;
                _dbCommand.CommandText = sqlCommand;

                using (var dbReader = _dbCommand.ExecuteReader())
                {
                    while (dbReader.Read())
                    {
                        // A NULL reference fails the cast, and the catch returns an empty list,
                        // discarding any references already read.
                        refs.Add((string)dbReader["reference"]);
                    }
                }

                return refs;
            }
            catch (Exception e)
            {
                LogWriter.WriteLine(ChannelIndex,"Database Error RecordCount() " + e, LogMode.Error, SourceThread.Ui);
                return new List<string>();
            }
            finally
            {
                Disconnect();
            }
        }



        /// <summary>
        /// Returns an open reader that the caller must dispose. This method never disconnects, so
        /// the caller's finally has to.
        /// </summary>
        private SqliteDataReader LoadRecords(string query)
        {
            // GetStyles and GetEras call Connect themselves before this, so the State check
            // normally finds the connection already open and skips a second Connect.
            try
            {
                if (_dbConnection.State != ConnectionState.Open)
                {
                    Connect();
                }

                _dbCommand.Connection = _dbConnection;
                _dbCommand.CommandText = query;
                return _dbCommand.ExecuteReader();
            }
            catch (Exception e)
            {
                LogWriter.WriteLine(ChannelIndex,"Database Error LoadRecords() " + e, LogMode.Error, SourceThread.Player);
                // Callers test for this null reader. The connection is left for their finally
                // blocks to close.
                return null;
            }
        }

        /// <summary>
        /// Finds one library row by reference. The argument is trimmed and its quotes doubled
        /// before splicing, so leading or trailing spaces never take part in the match. Returns
        /// null when no row matches or on error.
        /// </summary>
        public PlayItem LoadReference(string reference)
        {
            const string sqlCommand = "SELECT DISTINCT * FROM LIBRARY WHERE (REFERENCE = '###PARAMS###') LIMIT 1";

            try
            {
                if (_dbConnection.State != ConnectionState.Open)
                {
                    Connect();
                }

                _dbCommand.Connection = _dbConnection;
                string sqlCommand1 = sqlCommand;
                _dbCommand.CommandText = sqlCommand1.Replace(IntParameter, ConvertStringToVarChar2(reference));

                PlayItem item = null;

                using (SqliteDataReader dbReader = _dbCommand.ExecuteReader())
                {
                    while (dbReader.Read())
                    {
                        // LIMIT 1 leaves at most one row. When nothing matches, null is returned.
                        item = LoadPlayItemFromReader(dbReader, MusicExceptionType.Normal, null, null, 0, false);
                    }

                }

                return item;
            }
            catch (Exception e)
            {
                LogWriter.WriteLine(ChannelIndex,"Database Error LoadReference " + e, LogMode.Error, SourceThread.Player);
                return null;
            }
            finally
            {
                Disconnect();
            }
        }

        /// <summary>
        /// Returns an empty list when nothing matches and null on error. Only quotes are escaped,
        /// so a % or _ typed into the artist still acts as a LIKE wildcard.
        /// </summary>
        public List<PlayItem> LoadArtist(string artist)
        {
            // The artist is matched anywhere in the name. LIKE ignores case for ASCII letters in
            // SQLite.
            const string sqlCommand = "SELECT * FROM LIBRARY WHERE (ARTIST LIKE '%###PARAMS###%') ORDER BY ARTIST";

            try
            {
                if (_dbConnection.State != ConnectionState.Open)
                {
                    Connect();
                }

                _dbCommand.Connection = _dbConnection;
                _dbCommand.CommandText = sqlCommand.Replace(IntParameter, ConvertStringToVarChar2(artist));

                return ReadPlayItems(_dbCommand.ExecuteReader(), false, null);
            }
            catch (Exception e)
            {
                LogWriter.WriteLine(ChannelIndex,"Database Error LoadReference " + e, LogMode.Error, SourceThread.Player);
                return null;
            }
            finally
            {
                Disconnect();
            }
        }

        /// <summary>
        /// Matches ERA exactly against the trimmed text. GetEras reports 1985 under 1980, but this
        /// lookup does not group that way, so passing 1980 matches only rows stored as 1980.
        /// </summary>
        public List<PlayItem> LoadEra(string era)
        {
            const string sqlCommand = "SELECT * FROM LIBRARY WHERE (ERA = '###PARAMS###') ORDER BY ARTIST";

            try
            {
                if (_dbConnection.State != ConnectionState.Open)
                {
                    Connect();
                }

                _dbCommand.Connection = _dbConnection;
                _dbCommand.CommandText = sqlCommand.Replace(IntParameter, ConvertStringToVarChar2(era));

                return ReadPlayItems(_dbCommand.ExecuteReader(), false, null);
            }
            catch (Exception e)
            {
                LogWriter.WriteLine(ChannelIndex,"Database Error Era " + e, LogMode.Error, SourceThread.Player);
                return null;
            }
            finally
            {
                Disconnect();
            }
        }

        /// <summary>
        /// Matches GENRE1 exactly against the trimmed, quote-doubled text. GENRE1 is the same
        /// column whose values GetStyles lists.
        /// </summary>
        public List<PlayItem> LoadGenre(string genre)
        {
            const string sqlCommand = "SELECT * FROM LIBRARY WHERE (GENRE1 = '###PARAMS###') ORDER BY ARTIST";

            try
            {
                if (_dbConnection.State != ConnectionState.Open)
                {
                    Connect();
                }

                _dbCommand.Connection = _dbConnection;
                _dbCommand.CommandText = sqlCommand.Replace(IntParameter, ConvertStringToVarChar2(genre));

                return ReadPlayItems(_dbCommand.ExecuteReader(), false, null);
            }
            catch (Exception e)
            {
                LogWriter.WriteLine(ChannelIndex,"Database Error Genre " + e, LogMode.Error, SourceThread.Player);
                return null;
            }
            finally
            {
                Disconnect();
            }
        }

        /// <summary>
        /// As in LoadArtist, only quotes are escaped, so % or _ inside the title still act as
        /// wildcards within the prefix match.
        /// </summary>
        public List<PlayItem> LoadTitle(string title)
        {
            // Titles are matched by prefix.
            const string sqlCommand = "SELECT * FROM LIBRARY WHERE (TITLE LIKE '###PARAMS###%') ORDER BY TITLE";

            try
            {
                if (_dbConnection.State != ConnectionState.Open)
                {
                    Connect();
                }

                _dbCommand.Connection = _dbConnection;
                _dbCommand.CommandText = sqlCommand.Replace(IntParameter, ConvertStringToVarChar2(title));

                return ReadPlayItems(_dbCommand.ExecuteReader(), false, null);
            }
            catch (Exception e)
            {
                LogWriter.WriteLine(ChannelIndex,"Database Error Title " + e, LogMode.Error, SourceThread.Player);
                return null;
            }
            finally
            {
                Disconnect();
            }
        }

        /// <summary>
        /// LIKE without wildcards is a whole-value match that ignores ASCII case, so artists stored
        /// as SKIN, Skin or skin all match.
        /// </summary>
        public List<PlayItem> LoadSkins()
        {
            const string sqlCommand = "SELECT * FROM LIBRARY WHERE (ARTIST LIKE 'SKIN') ORDER BY ARTIST";

            try
            {
                if (_dbConnection.State != ConnectionState.Open)
                {
                    Connect();
                }

                _dbCommand.Connection = _dbConnection;
                _dbCommand.CommandText = sqlCommand;
                return ReadPlayItems(_dbCommand.ExecuteReader(), false, null);
            }
            catch (Exception e)
            {
                LogWriter.WriteLine(ChannelIndex,"Database Error Skins " + e, LogMode.Error, SourceThread.Player);
                return null;
            }
            finally
            {
                Disconnect();
            }
        }


        /// <summary>
        /// Only the ###PARAMS### placeholder is replaced. The caller owns the returned reader and
        /// the open connection.
        /// </summary>
        public SqliteDataReader LoadRecords(string query, string args)
        {
            try
            {
                if (_dbConnection.State != ConnectionState.Open)
                {
                    Connect();
                }

                _dbCommand.Connection = _dbConnection;
                _dbCommand.CommandText = query.Replace(IntParameter, ConvertStringToVarChar2(args));
                return _dbCommand.ExecuteReader();

            }
            catch (Exception e)
            {
                LogWriter.WriteLine(ChannelIndex,"Database Error LoadRecords() " + e, LogMode.Error, SourceThread.Player);
                return null;
            }
        }


        /// <summary>
        /// Fills the low and high BPM placeholders. GetBpmRange is the caller in this class and
        /// passes band limits as strings, such as "90" and "115". As with the other overload, the
        /// caller owns the reader and the connection.
        /// </summary>
        public SqliteDataReader LoadRecords(string query, string params1, string params2)
        {
            try
            {
                if (_dbConnection.State != ConnectionState.Open)
                {
                    Connect();
                }

                _dbCommand.Connection = _dbConnection;
                // params1 and params2 are substituted into the quoted placeholders as text, after
                // quotes are doubled.
                query = query.Replace(BpmParameterLow, ConvertStringToVarChar2(params1));
                query = query.Replace(BpmParameterHigh, ConvertStringToVarChar2(params2));

                _dbCommand.CommandText = query.Replace(BpmParameterLow, ConvertStringToVarChar2(params1));
                return _dbCommand.ExecuteReader();

            }
            catch (Exception e)
            {
                LogWriter.WriteLine(ChannelIndex,"Database Error LoadRecords() " + e, LogMode.Error, SourceThread.Player);
                return null;
            }
        }

        /// <summary>
        /// Genre names kept out of the browsable style list, compared without regard to case.
        /// </summary>
        public static string[] ExceptionStyles = { "ADVERT", "CHRISTMAS", "SILENCE", "VISUAL", "STABS", "SPORT" };
        /// <summary>
        /// Same list as ExceptionStyles but lets CHRISTMAS through.
        /// </summary>
        public static string[] ExceptionStylesExcludingChristmas = { "ADVERT", "SILENCE", "VISUAL", "STABS", "SPORT" };

        /// <summary>
        /// This mirrors ExceptionStyles in SQL with case-insensitive matching, so the energy
        /// queries never return those styles.
        /// </summary>
        private static readonly string SqlExcludeExceptionStyles =
            "(library.genre1 != 'Christmas' COLLATE NOCASE) AND (library.genre1 != 'advert' COLLATE NOCASE) AND (library.genre1 != 'silence' COLLATE NOCASE) AND (library.genre1 != 'visual' COLLATE NOCASE) AND (library.genre1 != 'stabs' COLLATE NOCASE) AND (library.genre1 != 'sport' COLLATE NOCASE)";

        /// <summary>
        /// Lists each genre with its track count and id, one record per GENRE1 value, skipping the
        /// exception styles and blank names. GENRE1_ID is not aggregated, so SQLite takes it from
        /// one row of each group.
        /// </summary>
        public List<QueryRecord> GetStyles()
        {
            const string sqlCommand = "SELECT GENRE1, GENRE1_ID, COUNT(TRACK_ID) AS TOTALTRACKS FROM LIBRARY GROUP BY GENRE1";

            var records = new List<QueryRecord>();

            try
            {
                // Connecting here means LoadRecords finds the connection open and skips its own
                // Connect.
                Connect();

                // A using statement accepts a null reference, so a failed LoadRecords reaches the
                // null check below without throwing on dispose.
                using (SqliteDataReader myReader = LoadRecords(sqlCommand))
                {
                    if (myReader != null)
                    {
                        while (myReader.Read())
                        {
                            // A NULL genre fails this cast, and the catch returns only the styles
                            // collected so far.
                            var item = (string)myReader["GENRE1"];

                            bool skipResult = false;
                            // The comparison ignores case. A blank or whitespace-only genre is
                            // skipped as well.
                            foreach (string exception in ExceptionStyles)
                            {
                                // A genre stored as Advert or advert matches ADVERT once both
                                // sides are upper-cased.
                                if (exception.ToUpper() == item.ToUpper())
                                {
                                    skipResult = true;
                                    break;
                                }
                                if (string.IsNullOrEmpty(item.Trim()))
                                {
                                    skipResult = true;
                                    break;
                                }
                            }
                            if (!skipResult)
                            {
                                var genreId = 0;
                                try
                                {
                                    // A missing or non-numeric GENRE1_ID leaves the style id at 0
                                    // instead of dropping the style.
                                    genreId = Convert.ToInt32(myReader["GENRE1_ID"]);
                                }
                                catch
                                {
                                    // ignored
                                }
                                // TOTALTRACKS is COUNT(TRACK_ID), so it counts the group's rows
                                // whose track id is not NULL. Every style starts unselected.
                                var styleItem = new QueryRecord(item, Convert.ToInt32(myReader["TOTALTRACKS"]), genreId)
                                {
                                    Selected = false
                                };
                                
                                records.Add(styleItem);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogWriter.WriteLine(ChannelIndex,"Database Error GetStyles() " + e, LogMode.Error, SourceThread.Player);
                return records;
            }
            finally
            {
                Disconnect();
            }

            return records;
        }


        /// <summary>
        /// Lists decades with track counts, built by cutting each ERA value down to its decade and
        /// adding together adjacent groups. A NULL ERA, or one shorter than three characters, ends
        /// the read, and the catch returns the decades gathered so far.
        /// </summary>
        public List<QueryRecord> GetEras()
        {
            const string sqlCommand = "SELECT DISTINCT ERA, COUNT(TRACK_ID) AS TOTALTRACKS FROM LIBRARY GROUP BY ERA";

            var records = new List<QueryRecord>();

            try
            {
                Connect();

                using (SqliteDataReader myReader = LoadRecords(sqlCommand))
                {
                    if (myReader != null)
                    {
                        // previousEra starts empty, which no four-character decade can equal, so
                        // the first kept row always opens a new record.
                        string previousEra = "";
                        var counter = 0;

                        while (myReader.Read())
                        {
                            // Example: rows 1983 with 10 tracks and 1987 with 4, arriving one
                            // after the other, become a single 1980 record of 14. A value such as
                            // 95 throws at Substring, which needs three characters.
                            string item = (string)myReader["ERA"];

                            // An era of "0" is left out of the list entirely.
                            if(item == "0") { continue; }
                            //get rid of rogue numbers
                            item = item.Substring(0, 3) + "0";

                            //group 90s, 1890s etc.
                            var itemRecord = new QueryRecord(item, Convert.ToInt32(myReader["TOTALTRACKS"]));

                            // Only adjacent rows are merged. The GROUP BY output order must place
                            // years of the same decade together, or the decade appears twice.
                            if (item == previousEra)
                            {
                                // counter always equals records.Count, so counter - 1 is the
                                // record added last.
                                records[counter - 1].TrackCount += itemRecord.TrackCount;
                            }
                            else
                            {
                                records.Add(itemRecord);
                                previousEra = item;
                                counter++;
                            }

                        }
                    }
                }

            }
            catch (Exception e)
            {
                LogWriter.WriteLine(ChannelIndex,"Database Error GetStyles() " + e, LogMode.Error, SourceThread.Player);
                return records;
            }
            finally
            {
                Disconnect();
            }

            return records;
        }


        /// <summary>
        /// Counts library tracks in three fixed BPM bands, Low 0 to 90, Medium 90 to 115 and High
        /// 115 to 999. Both limits are inclusive, so a track at exactly 90 or 115 is counted in two
        /// bands.
        /// </summary>
        public List<QueryRecord> GetBpms()
        {
            const string sqlCommand = "SELECT COUNT(TRACK_ID) AS TOTALTRACKS FROM LIBRARY WHERE (BPM >= '###PARAMSLOW###') AND (BPM <= '###PARAMSHIGH###')";
            var records = new List<QueryRecord>();

            try
            {
                //LOW
                QueryRecord low = GetBpmRange(sqlCommand, "Low", "0", "90");
                QueryRecord medium = GetBpmRange(sqlCommand, "Medium", "90", "115");
                QueryRecord high = GetBpmRange(sqlCommand, "High", "115", "999");

                // Bands with no tracks are left out, so the list can have between zero and three
                // entries.
                if (low.TrackCount > 0) { records.Add(low); }
                if (medium.TrackCount > 0) { records.Add(medium); }
                if (high.TrackCount > 0) { records.Add(high); }

            }
            catch (Exception e)
            {
                LogWriter.WriteLine(ChannelIndex,"Database Error GetStyles() " + e, LogMode.Error, SourceThread.Player);
                return records;
            }
            finally
            {
                Disconnect();
            }

            return records;
        }

        /// <summary>
        /// Runs the count query for one band and names the record after it. A record with an empty
        /// name and count 0 comes back when the reader is null or returns no row.
        /// </summary>
        private QueryRecord GetBpmRange(string query, string name, string low, string high)
        {
            var item = new QueryRecord("", 0);
            // Each band opens and closes its own connection. GetBpms therefore connects three
            // times and calls Disconnect again at the end.
            Connect();
            // There is no catch here, so exceptions reach GetBpms. Its catch then returns an empty
            // list, because bands are only added after all three counts succeed.
            try
            {
                
                using (SqliteDataReader myReader = LoadRecords(query, low, high))
                {
                    // A null reader means LoadRecords already logged the error. The empty record
                    // with a count of 0 is then dropped by GetBpms.
                    if (myReader == null) { return item; }
                    
                    while (myReader.Read())
                    {
                        item = new QueryRecord(name, Convert.ToInt32(myReader["TOTALTRACKS"]));
                    }
                }

                return item;
            }             
            finally
            {
                Disconnect();
            }
        }


        /// <summary>
        /// Prepares a value for splicing between single quotes in SQL text. It trims, then doubles
        /// quotes, so " O'Neil " becomes O''Neil. A null argument throws, and each caller's catch
        /// turns that into its error value.
        /// </summary>
        private string ConvertStringToVarChar2(string targetString)
        {
            targetString = targetString.Trim();

            return targetString.Replace("'", "''");
        }

        /// <summary>
        /// Maps one PROFILE row with direct casts, so every listed column must exist and hold
        /// exactly the cast type. A NULL or a value of another type makes the method log and return
        /// null.
        /// </summary>
        private ProfileItem LoadProfileItem(SqliteDataReader reader)
        {
            try
            {
                var play = new ProfileItem
                {
                    PlaylistName = (string)reader["NAME"],
                    ProfileId = (int)reader["PROFILE_ID"],
                    PlaylistTypeId = (ProfileType)reader["PROFILETYPE_ID"],
                    Shuffle = (bool)reader["SHUFFLE"],
                    StartDate = (DateTime)reader["STARTDATE"],
                    StartTime = (DateTime)reader["STARTTIME"],
                    ValidMonday = (bool)reader["VALIDMONDAY"],
                    ValidTuesday = (bool)reader["VALIDTUESDAY"],
                    ValidWednesday = (bool)reader["VALIDWEDNESDAY"],
                    ValidThursday = (bool)reader["VALIDTHURSDAY"],
                    ValidFriday = (bool)reader["VALIDFRIDAY"],
                    ValidSaturday = (bool)reader["VALIDSATURDAY"],
                    ValidSunday = (bool)reader["VALIDSUNDAY"],
                    BpmOrder = (int)reader["BPMSTEP"]
                };
                // BpmOrder is set to 0 here, replacing the BPMSTEP value read above.
                play.BpmOrder = 0;
                // PLAYORDER is read as a string, and PlayList starts out null on every profile
                // item.
                play.PlayOrder = (string)reader["PLAYORDER"];
                play.PlayList = null;
                return play;
            }
            catch (Exception e)
            {
                LogWriter.WriteLine(ChannelIndex,"LoadProfileItem " + e, LogMode.Error, SourceThread.Player);
                // A null result makes the caller's timetable load fail as a whole.
                return null;
            }
        }

        /// <summary>
        /// Builds a PlayItem from a library row, filling fields in order and stopping at the first
        /// required column that fails. The item is still returned, partly filled, with Status
        /// Undetermined. The list readers in this class drop such a row when its FileName stayed
        /// empty.
        /// </summary>
        public PlayItem LoadPlayItem(SqliteDataReader reader, int fromProfileId, bool scheduled)
        {
            var item = new PlayItem
            {
                Status = DownloadFileStatus.Undetermined.ToString()
            };

            try
            {
                // TRACK_ID must box as an int for this cast. Any other type ends the mapping here,
                // leaving every later field at its default, FileName included.
                item.TrackId = Convert.ToString((int)reader["TRACK_ID"]);
                item.Title = (string)reader["TITLE"];
                item.Artist = (string)reader["ARTIST"];
                item.Genre1 = (string)reader["GENRE1"];
                item.Era = Convert.ToInt32(reader["ERA"]);
                item.DurationInSeconds = Convert.ToInt32(reader["DURATION"]);
                // Duration text is derived from the whole-second DURATION column. For example, 245
                // is passed to the formatter as 245.0.
                item.Duration = TimeUtils.FormatToHourMinutesSeconds(Convert.ToDouble(item.DurationInSeconds), false);
                
                item.Reference = (string)reader["REFERENCE"];
                item.ArtistId = Convert.ToInt32(reader["ARTIST_ID"]);
                item.Bpm = (int)reader["BPM"];
                item.StyleId = (int)reader["GENRE1_ID"];
                item.FileName = (string)reader["FILENAME"];
                item.ServerPath = (string)reader["PATH"];
                item.HasAudio = (bool)reader["HASAUDIO"];
                item.HasVideo = (bool)reader["HASVIDEO"];
                item.FileLength = Convert.ToInt64(reader["FILELENGTH"]);
                item.BaseMediaType = Convert.ToInt32(reader["MEDIATYPE_ID"]);
                // These columns are optional. If one is missing, the assignments after it are
                // skipped and Md5Sum becomes empty; the fields already set keep their values.
                try
                {
                    item.ForcePlayLogging = (bool)reader["LOGPLAY"];                    
                    item.HasArtwork = (bool)reader["HASARTWORK"];
                    item.Md5Sum = (string)reader["FILEHASH"];
                    item.DurationInMs = Convert.ToInt32(reader["DURATIONMS"]);
                }
                catch
                {
                    item.Md5Sum = "";
                }

                try
                {
                    // Day flags, PLAYTIME and TIMED exist only on schedule joins. A missing one is
                    // logged at debug level and leaves the rest at their defaults.
                    if (scheduled)
                    {
                        item.ValidMonday = (bool)reader["VALIDMONDAY"];
                        item.ValidTuesday = (bool)reader["VALIDTUESDAY"];
                        item.ValidWednesday = (bool)reader["VALIDWEDNESDAY"];
                        item.ValidThursday = (bool)reader["VALIDTHURSDAY"];
                        item.ValidFriday = (bool)reader["VALIDFRIDAY"];
                        item.ValidSaturday = (bool)reader["VALIDSATURDAY"];
                        item.ValidSunday = (bool)reader["VALIDSUNDAY"];
                        item.PlayTimeInSeconds = Convert.ToInt32(reader["PLAYTIME"]);
                        item.Timed = Convert.ToBoolean(reader["TIMED"]);
                    }
                }
                catch (Exception e)
                {
                    LogWriter.WriteLine(ChannelIndex,"LoadProfileItem " + e, LogMode.Debug, SourceThread.Player);
                }
           

                // FromProfileId is set only when every required column above has loaded. Otherwise
                // it stays at its default.
                item.FromProfileId = fromProfileId;

            }
            catch
            {
            }
            return item;
        }

        /// <summary>
        /// Same mapping as LoadPlayItem without the day flags and TIMED. PLAYTIME is required here,
        /// so a row without it stops before FromProfileId and the optional columns are set.
        /// </summary>
        public PlayItem LoadTimedPlayItem(SqliteDataReader reader, int fromProfileId)
        {
            var item = new PlayItem
            {
                Status = DownloadFileStatus.Undetermined.ToString()
            };

            try
            {
                item.TrackId = Convert.ToString((int)reader["TRACK_ID"]);
                item.Title = (string)reader["TITLE"];
                item.Artist = (string)reader["ARTIST"];
                item.Genre1 = (string)reader["GENRE1"];
                item.Era = Convert.ToInt32(reader["ERA"]);
                item.DurationInSeconds = Convert.ToInt32(reader["DURATION"]);
                item.Duration = TimeUtils.FormatToHourMinutesSeconds(Convert.ToDouble(item.DurationInSeconds), false);
                item.Reference = (string)reader["REFERENCE"];
                item.ArtistId = Convert.ToInt32(reader["ARTIST_ID"]);
                item.Bpm = (int)reader["BPM"];
                item.StyleId = (int)reader["GENRE1_ID"];
                item.FileName = (string)reader["FILENAME"];
                item.ServerPath = (string)reader["PATH"];
                item.HasAudio = (bool)reader["HASAUDIO"];
                item.HasVideo = (bool)reader["HASVIDEO"];
                item.FileLength = Convert.ToInt64(reader["FILELENGTH"]);
                item.BaseMediaType = Convert.ToInt32(reader["MEDIATYPE_ID"]);
                item.PlayTimeInSeconds = Convert.ToInt32(reader["PLAYTIME"]);
                item.FromProfileId = fromProfileId;
                try
                {
                    item.ForcePlayLogging = (bool)reader["LOGPLAY"];
                    item.HasArtwork = (bool)reader["HASARTWORK"];
                    item.Md5Sum = (string)reader["FILEHASH"];
                    item.DurationInMs = Convert.ToInt32(reader["DURATIONMS"]);
                }
                catch
                {
                    item.Md5Sum = "";
                }
            }
            catch
            {
            }
            return item;
        }

        /// <summary>
        /// Wraps LoadPlayItem and then applies the favourite and enabled flags. Every caller in
        /// this class passes Normal with null lists, so items come back enabled and are not marked
        /// favourite by this method.
        /// </summary>
        private PlayItem LoadPlayItemFromReader(SqliteDataReader reader, MusicExceptionType musicType,
            string[] tracksDisabled, string[] tracksFavorite, int fromProfileId, bool scheduled)
        {
            PlayItem item;
            try
            {
                item = LoadPlayItem(reader, fromProfileId, scheduled);
            }
            catch (Exception e)
            {
                LogWriter.WriteLine(ChannelIndex,"LoadProfileItem " + e, LogMode.Error, SourceThread.Player);
                return null;
            }

            if (musicType == MusicExceptionType.Favorites)
            {
                item.Favorite = true;
            }

            // Exceptions mode disables the item. A non-null tracksDisabled list then decides
            // Enabled on its own, replacing that result.
            item.Enabled = musicType != MusicExceptionType.Exceptions;

            if (tracksDisabled != null)
            {
                item.Enabled = !CheckExceptions(tracksDisabled, item.Reference);
            }

            if (tracksFavorite != null)
            {
                // Favourites are matched against Reference exactly, and case counts.
                item.Favorite = CheckExceptions(tracksFavorite, item.Reference);
            }

            return item;
        }

        /// <summary>
        /// Timed counterpart of LoadPlayItemFromReader, used by ReadTimedItems. It does no
        /// favourite or enabled handling.
        /// </summary>
        private PlayItem LoadTimedItemFromReader(SqliteDataReader reader, int fromProfileId)
        {
            PlayItem item;
            try
            {
                item = LoadTimedPlayItem(reader, fromProfileId);
            }
            catch (Exception e)
            {
                LogWriter.WriteLine(ChannelIndex,"LoadProfileItem " + e, LogMode.Error, SourceThread.Player);
                return null;
            }

            return item;
        }

        /// <summary>
        /// Exact, case-sensitive test of whether checkItem appears in exceptList. A null list never
        /// matches.
        /// </summary>
        private bool CheckExceptions(string[] exceptList, string checkItem)
        {
            if (exceptList == null)
            {
                return false;
            }

            // A reference of "0" never counts as a match.
            if (checkItem == "0")
            {
                return false;
            }

            foreach (string exception in exceptList)
            {
                if (exception == checkItem)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Loads every interrupt row. A row that fails to map is logged and skipped instead of
        /// failing the whole list, and null is returned only when the query or read itself fails.
        /// </summary>
        public List<InterruptItem> LoadInterrupts()
        {
            const string sqlCommand = "SELECT * FROM INTERRUPTS";

            try
            {
                if (_dbConnection.State != ConnectionState.Open)
                {
                    Connect();
                }

                _dbCommand.Connection = _dbConnection;
                _dbCommand.CommandText = sqlCommand;
                return ReadInterruptItems(_dbCommand.ExecuteReader());
            }
            catch (Exception e)
            {
                LogWriter.WriteLine(ChannelIndex, "Database Error LoadInterrupts " + e, LogMode.Error, SourceThread.Player);
                return null;
            }
            finally
            {
                Disconnect();
            }
        }

        private List<InterruptItem> ReadInterruptItems(SqliteDataReader reader)
        {
            try
            {
                if (reader == null)
                {
                    return null;
                }

                var playItems = new List<InterruptItem>();

                using (reader)
                {
                    while (reader.Read())
                    {
                        try
                        {
                            // COMMAND_ID is matched to a PlayerCommands member ignoring case, and
                            // Enum.Parse also accepts a numeric string. An unknown name throws and
                            // skips only this row. Convert.ToString turns a NULL ARGS, ASSET_ID or
                            // INTERRUPT into an empty string.
                            var item = new InterruptItem
                            {
                                DirectionId = Convert.ToInt32(reader["DIRECTION"]),
                                InterruptType = Convert.ToInt32(reader["INTERRUPT_TYPE"]),
                                CommandId = (PlayerCommands)Enum.Parse(typeof(PlayerCommands), (string)reader["COMMAND_ID"], true),
                                CommandArgs = Convert.ToString(reader["ARGS"]),
                                AssetId = Convert.ToString(reader["ASSET_ID"]),
                                Interrupt = Convert.ToString(reader["INTERRUPT"])
                            };

                            playItems.Add(item);
                        }
                        catch (Exception e)
                        {
                            // Only the message is logged for a bad row, not the stack trace, and
                            // the loop moves on to the next row.
                            LogWriter.WriteLine(ChannelIndex, "Interrupt " + e.Message, LogMode.Error, SourceThread.Player);
                        }                        
                    }
                }

                return playItems;
            }
            catch (Exception e)
            {
                LogWriter.WriteLine(ChannelIndex,"Database Error ReadInterruptItems " + e, LogMode.Error, SourceThread.Player);
                return null;
            }
          
        }



        /// <summary>
        /// Takes ownership of the reader and disposes it. A null reader gives null, and a failure
        /// part way through discards the rows read so far and also gives null.
        /// </summary>
        private List<PlayItem> ReadTimedItems(SqliteDataReader reader)
        {
            try
            {
                if (reader == null)
                {
                    return null;
                }

                var playItems = new List<PlayItem>();

                using (reader)
                {
                    var counter = 0;
                    while (reader.Read())
                    {
                        PlayItem item = LoadTimedItemFromReader(reader, 0);
                        // Rows whose FileName did not load are dropped. Index numbers only the
                        // kept rows, so indexes run 0..n-1 with no gaps.
                        if (!string.IsNullOrEmpty(item.FileName))
                        {
                            item.Index = counter;
                            counter ++;
                            playItems.Add(item);
                        }
                    }
                }

                return playItems;
            }
            catch (Exception e)
            {
                LogWriter.WriteLine(ChannelIndex,"Database Error ReadPlayItems " + e, LogMode.Error, SourceThread.Player);
                return null;
            }
        }
      
        /// <summary>
        /// Shared row reader for most list queries. It disposes the reader, drops rows without a
        /// file name, numbers the kept rows from 0, and sets HasRule from rules or to empty. A
        /// failure part way through discards the rows gathered so far and returns null.
        /// </summary>
        private List<PlayItem> ReadPlayItems(SqliteDataReader reader, bool scheduled, ITriggers rules)
        {
            try
            {
            if (reader == null)
            {
                return null;
            }

            var playItems = new List<PlayItem>();
        
            using (reader)
            {
                    int counter = 0;
                    while (reader.Read())
                    {
                        PlayItem item = LoadPlayItemFromReader(reader, MusicExceptionType.Normal, null, null, 0, scheduled);
                        if (rules == null)
                        {
                            item.HasRule = "";
                        }
                        else
                        {
                            // Rules are looked up by file name, and an empty string means no rule.
                            item.HasRule = rules.Rule(item.FileName);
                        }
                        
                        // HasRule is set before this check, so a row that is then dropped has
                        // still been passed to rules.Rule with whatever FileName it has.
                        if (!string.IsNullOrEmpty(item.FileName))
                        {
                            item.Index = counter;
                            counter++;
                            playItems.Add(item);
                        }
                    }
            }

            return playItems;
            }
            catch (Exception e)
            {
                LogWriter.WriteLine(ChannelIndex, "Database Error ReadPlayItems " + e, LogMode.Error, SourceThread.Player);
                return null;
            }
        }

        /// <summary>
        /// Returns references in row order, keeping duplicates. A NULL reference fails the cast,
        /// and null is returned for the whole list.
        /// </summary>
        private List<string> ReadReference(SqliteDataReader reader)
        {
            try
            {
                if (reader == null)
                {
                    return null;
                }

                var refs = new List<string>();

                using (reader)
                {

                    while (reader.Read())
                    {
                        var item = (string)reader["REFERENCE"];
                        refs.Add(item);

                    }
                }

                return refs;
            }
            catch (Exception e)
            {
                LogWriter.WriteLine(ChannelIndex,"Database Error ReadPlayItems " + e, LogMode.Error, SourceThread.Player);
                return null;
            }
        }


        /// <summary>
        /// Maps each row to a TrackInfo download entry. Unlike ReadPlayItems, it keeps every row
        /// and assigns no index. A NULL PATH becomes an empty prefix, so the file name is preceded
        /// by a lone "/".
        /// </summary>
        private List<TrackInfo> ReadTrackItems(SqliteDataReader reader)
        {
            try
            {
                if (reader == null)
                {
                    return null;
                }

                var playItems = new List<TrackInfo>();

                using (reader)
                {
                    while (reader.Read())
                    {

                        // The path and file name are joined with "/", whatever the platform
                        // separator.
                        var filepath = Convert.ToString(reader["PATH"] + "/" + (string)reader["FILENAME"]);
                        // FILELENGTH and GENRE1_ID are required. A NULL in either makes Convert
                        // throw, and the whole list comes back null.
                        var length = Convert.ToInt64(reader["FILELENGTH"]);
                        var styleId = Convert.ToInt32(reader["GENRE1_ID"]);
                        string hash;
                        try
                        {
                            // A missing FILEHASH column gives an empty hash instead of failing the
                            // whole read.
                            hash = Convert.ToString(reader["FILEHASH"]);
                        }
                        catch
                        {
                            hash = "";
                        }

                        var item = new TrackInfo { FileName = filepath, Length = length, StyleId = styleId, Md5Sum = hash };
                        playItems.Add(item);
                    }
                }

                return playItems;
            }
            catch (Exception e)
            {
                LogWriter.WriteLine(ChannelIndex,"Database Error ReadTrackItems " + e, LogMode.Error, SourceThread.Player);
                return null;
            }
        }


        #region Energy Manager Methods

        /// <summary>
        /// Counts non-exception-style tracks in each band of a freshly constructed EnergyMapper,
        /// using that map's own Min and Max values. The counted map is returned.
        /// </summary>
        public EnergyMapper LoadEnergyMap(EnergyMapper energy)
        {
            // Limits are spliced as text into quoted placeholders, and both ends are inclusive. If
            // two adjacent bands share a limit, a track at that BPM counts in both.
            string sqlCommand = "SELECT count(bpm) as count FROM library WHERE (BPM >= '###PARAMSLOW###') AND (BPM <= '###PARAMSHIGH###') AND " + SqlExcludeExceptionStyles;

            //get tracks in each bpm range
            try
            {
                if (_dbConnection.State != ConnectionState.Open)
                {
                    Connect();
                }

                var newEnergy = new EnergyMapper();

                // One count query runs per band of a freshly built map, all on the same open
                // connection. Counts are written into that new map.
                for (int i = 0; i < newEnergy.Map.Count; i++)
                {
                    _dbCommand.Connection = _dbConnection;
                    _dbCommand.CommandText = sqlCommand.Replace(BpmParameterLow,newEnergy.Map[i].Min.ToString()).Replace(BpmParameterHigh,newEnergy.Map[i].Max.ToString());
                    using (SqliteDataReader myReader = _dbCommand.ExecuteReader())
                    {
                        if (myReader != null)
                        {
                            while (myReader.Read())
                            {
                                newEnergy.Map[i].Count = Convert.ToInt32(myReader["count"]);
                            }
                        }
                    }
                }
                return newEnergy;
            }
            catch (Exception e)
            {
                // The log text here reads LoadInterrupts, so search for that when tracing energy
                // map failures.
                LogWriter.WriteLine(ChannelIndex, "Database Error LoadInterrupts " + e, LogMode.Error, SourceThread.Player);
                // On failure an uncounted map is returned, never null.
                return new EnergyMapper();
            }
            finally
            {
                Disconnect();
            }
        }

        /// <summary>
        /// Returns library tracks whose BPM falls in the chosen energy band, excluding the
        /// exception styles.
        /// </summary>
        public List<PlayItem> LoadPlaylist(EnergyMapper energy, int index)
        {
            string sqlCommand = "SELECT * FROM library WHERE (BPM >= '###PARAMSLOW###') AND (BPM <= '###PARAMSHIGH###') AND " + SqlExcludeExceptionStyles;

            try
            {
                // The index is passed through the map's CheckIndex before it is used to pick a
                // band.
                index = energy.CheckIndex(index);

                
                // Min and Max of the chosen band become inclusive BPM limits. For a band of 100 to
                // 120, tracks at both 100 and 120 are included.
                Energy item = energy.Map[index];
                var startBpm = item.Min;
                var endBpm = item.Max;                
                
                
                if (_dbConnection.State != ConnectionState.Open)
                {
                    Connect();
                }
                
                _dbCommand.Connection = _dbConnection;

                var newSqlCommand = sqlCommand.Replace(BpmParameterLow, startBpm.ToString());
                newSqlCommand = newSqlCommand.Replace(BpmParameterHigh, endBpm.ToString());

                //Filter not to have docus, link, trails, silence, adverts etc.
                _dbCommand.CommandText = newSqlCommand;

                // Results come back in whatever order SQLite returns, since the query has no ORDER
                // BY, and no trigger rules are attached.
                return ReadPlayItems(_dbCommand.ExecuteReader(), false, null);
            }
            catch (Exception e)
            {
                LogWriter.WriteLine(ChannelIndex,"Database Error LoadPlaylist " + e, LogMode.Error, SourceThread.Player);
                return null;
            }
            finally
            {
                Disconnect();
            }
        }

        #endregion
    }
}
