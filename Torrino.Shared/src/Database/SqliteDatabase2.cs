/*
 * Reads a channel's SQLite database and turns its rows into player models: timetable profiles,
 * playlists, adverts, visuals, library searches, summary counts, interrupts and energy bands. Each
 * query method opens its own connection through OpenConnection and binds values with AddParam.
 * Most then hand the reader to a Read* helper, which maps rows through the Load*Item methods and
 * disposes the reader before the connection closes. The only state shared between calls is
 * ChannelIndex, which tags every log line, and DataSource, which must be set through the
 * constructor or Init before the first query. Failures are logged and turned into null, 0, an
 * empty list or a default record rather than thrown, and which fallback applies differs from
 * method to method.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Torrino.Shared.Downloader;
using Torrino.Shared.Logging;
using Torrino.Shared.Player;
using Torrino.Shared.Player.Trigger;
using Torrino.Shared.Utilities;
using Mono.Data.Sqlite;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Torrino.Shared.Database
{
    /// <summary>
    /// No connection is kept between calls, so one instance can serve repeated queries, each
    /// opening and closing its own SQLite connection. The LoadRecords overloads differ: they hand
    /// an open reader, and with it the connection, to the caller.
    /// </summary>
    public class SqliteDatabase2 : IDataSource, IDisposable
    {
        /// <summary>
        /// Passed to every LogWriter call in this class so that log lines are attributed to the
        /// channel; it plays no part in any query.
        /// </summary>
        public int ChannelIndex { get; set; }

        /// <summary>
        /// Placed unchanged into the connection string on every open, so a new value takes effect
        /// from the next query; it must be set before any query method runs.
        /// </summary>
        public string DataSource { get; set; }

        /// <summary>
        /// Leaves ChannelIndex at 0 and DataSource null, so Init or the property setters must
        /// supply a data source before any query.
        /// </summary>
        public SqliteDatabase2() { }

        public SqliteDatabase2(int channelIndex, string dataSource)
        {
            Init(channelIndex, dataSource);
        }

        /// <summary>
        /// Only stores the two values and opens nothing, so it can be called again to point the
        /// same instance at another database for later queries.
        /// </summary>
        public void Init(int channelIndex, string dataSource)
        {
            ChannelIndex = channelIndex;
            DataSource = dataSource;
        }

        /// <summary>
        /// No connection or reader is held in a field, so the empty Dispose(bool) has nothing to
        /// release.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public void Dispose(bool disposing)
        {
        }

        /// <summary>
        /// Rebuilt from DataSource on each open, so OpenConnection never works from a stale value
        /// after Init changes the path.
        /// </summary>
        private string BuildConnectionString()
        {
            // WAL journaling lets readers run alongside a writer.
            return string.Format("Data Source={0};Journal Mode=WAL;Synchronous=NORMAL;Pooling=True;Default Timeout=5", DataSource);
        }

        /// <summary>
        /// Each call opens its own pooled connection. busy_timeout makes a locked database wait up
        /// to 5000 ms before the call fails.
        /// </summary>
        private SqliteConnection OpenConnection()
        {
            var conn = new SqliteConnection(BuildConnectionString());
            conn.Open();
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = "PRAGMA foreign_keys=ON; PRAGMA busy_timeout=5000;";
                cmd.ExecuteNonQuery();
            }
            return conn;
        }

        /// <summary>
        /// A null value is sent as DBNull, because a parameter cannot carry a CLR null.
        /// </summary>
        private static void AddParam(SqliteCommand cmd, string name, object value)
        {
            // The name must match the placeholder in CommandText, including the @ sign. A reused
            // command clears Parameters before adding the same names again, as LoadEnergyMap does
            // for each band.
            var p = cmd.CreateParameter();
            p.ParameterName = name;
            p.Value = value ?? DBNull.Value;
            cmd.Parameters.Add(p);
        }

        /// <summary>
        /// null becomes an empty string; otherwise the value is trimmed and each ' is doubled, so
        /// "O'Neil" becomes "O''Neil".
        /// </summary>
        private string ConvertStringToVarChar2(string targetString)
        {
            // Used only by the LoadRecords overloads, which splice the returned text straight into
            // SQL instead of binding it.
            targetString = ((targetString == null) ? "" : targetString.Trim());
            return targetString.Replace("'", "''");
        }

        /// <summary>
        /// Returns -1 when no row exists for the date, the id is null, or the id is not an integer,
        /// so callers fall back to normal generation.
        /// </summary>
        public int PlaylistId(string dateRequired)
        {
            try
            {
                using (var conn = OpenConnection())
                using (var cmd = conn.CreateCommand())
                {
                    // The date string is compared exactly as given, with no parsing, so the
                    // caller's text must match the stored playlistdate form. With no ORDER BY,
                    // LIMIT 1 makes no fixed choice when several rows share a date.
                    cmd.CommandText = "SELECT daily_playlist.playlistid FROM daily_playlist WHERE daily_playlist.playlistdate = @date LIMIT 1";
                    AddParam(cmd, "@date", dateRequired);
                    using (var reader = cmd.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            // A stored 42 or "42" parses to 42 and is returned. A value such as
                            // "4.5" fails TryParse, leaves the reader block, and reaches the
                            // information log below, which returns -1.
                            var value = reader["playlistid"];
                            if (value == null || value == DBNull.Value) return -1;
                            int v;
                            if (int.TryParse(value.ToString(), out v)) return v;
                        }
                    }
                }
                // Reached when the query found no row or the id did not parse; both cases are
                // logged as information, not as errors.
                LogWriter.WriteLine(ChannelIndex, "Database using normal generation.", LogMode.Information, SourceThread.Player);
                return -1;
            }
            catch (FormatException)
            {
                LogWriter.WriteLine(ChannelIndex, "Database using normal generation.", LogMode.Information, SourceThread.Player);
                return -1;
            }
            catch (Exception ex)
            {
                // Errors such as a missing table, or a lock that outlasts the busy timeout, also
                // give -1. Callers therefore cannot tell a failure from a date with no playlist
                // except through the log.
                LogWriter.WriteLine(ChannelIndex, "Database Error DailyPlaylistId() " + ex, LogMode.Error, SourceThread.Player);
                return -1;
            }
        }

        /// <summary>
        /// Returns null on error. A profile type not handled by the switch leaves the SQL null, and
        /// executing it fails into that path.
        /// </summary>
        public List<ProfileItem> LoadTimeTable(ProfileType id, DateTime date)
        {
            // Each handled ProfileType maps to a fixed PROFILETYPE_ID: Music 1, Events 3,
            // PrimaryVisuals 6, SecondaryVisuals 7. The same numbers appear in the playlist and
            // visuals queries below.
            string sqlString = null;
            switch (id)
            {
                case ProfileType.Music:
                    sqlString = "SELECT * FROM PROFILE WHERE PROFILETYPE_ID = 1";
                    break;
                case ProfileType.Events:
                    sqlString = "SELECT * FROM PROFILE WHERE PROFILETYPE_ID = 3";
                    break;
                case ProfileType.PrimaryVisuals:
                    sqlString = "SELECT * FROM PROFILE WHERE PROFILETYPE_ID = 6";
                    break;
                case ProfileType.SecondaryVisuals:
                    sqlString = "SELECT * FROM PROFILE WHERE PROFILETYPE_ID = 7";
                    break;
            }
            try
            {
                var profile = new List<ProfileItem>();
                using (var conn = OpenConnection())
                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandText = sqlString;
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // A row whose columns fail to map comes back null from LoadProfileItem
                            // and is skipped without stopping the read.
                            var item = LoadProfileItem(reader);
                            if (item != null)
                            {
                                var valid = AddProfile(item, date);
                                // A profile is rejected when any kept profile already has a later
                                // StartDate, and the loop below drops kept profiles with an
                                // earlier one, so the result does not depend on row order. For
                                // example, take valid profiles with start dates D1 and a later D2.
                                // Reading D1 first adds it, then adding D2 removes D1. Reading D2
                                // first makes D1 fail this test. Either order keeps only D2.
                                if (valid && !profile.Exists(p => p.StartDate > item.StartDate))
                                {
                                    LogWriter.WriteLine(ChannelIndex, "Adding profile " + item.StartDate.ToString("dd/MM/yyy") + " " + item.StartTime.ToString("HH:mm:ss") + " " + item.PlaylistName, LogMode.Information, SourceThread.Player);
                                    profile.Add(item);
                                    // Adding a profile drops every kept profile with an earlier
                                    // StartDate, so only profiles sharing the latest valid start
                                    // date survive. They are put in start-time order before the
                                    // timetable is built.
                                    for (var i = 0; i < profile.Count; i++)
                                    {
                                        var pItem = profile[i];
                                        if (pItem.StartDate < item.StartDate)
                                        {
                                            // Stepping i back after Remove makes the next pass
                                            // examine the element that shifted into slot i;
                                            // without it, the profile right after each removed one
                                            // would never be checked.
                                            profile.Remove(pItem);
                                            i--;
                                            LogWriter.WriteLine(ChannelIndex, "Removing " + pItem.StartDate.ToString("dd/MM/yyy") + " " + pItem.StartTime.ToString("HH:mm:ss") + " - " + pItem.PlaylistName, LogMode.Information, SourceThread.Player);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // Only the time of day is compared, so the date parts of StartTime do not affect
                // order. FormatTimeTable depends on this order because it ends each slot at the
                // next slot's start. List.Sort is not stable, so profiles with equal start times
                // may come out in either order.
                profile.Sort((a, b) => a.StartTime.TimeOfDay.CompareTo(b.StartTime.TimeOfDay));
                // An empty list comes back when no row is valid for the date, while null means an
                // exception reached the catch below, so callers must test for both.
                return FormatTimeTable(profile);
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(ChannelIndex, "Database Error LoadProfile() " + ex, LogMode.Error, SourceThread.Player);
                return null;
            }
        }

        /// <summary>
        /// Each slot ends where the next one starts, and the last slot ends at 23:59:59 today. Only
        /// the time of day is used. For example, slots starting at 09:00:00 and 12:30:00 give the
        /// first one 12600 seconds. The list must already be in start order. On any error the input
        /// list is returned without end times or durations.
        /// </summary>
        private List<ProfileItem> FormatTimeTable(List<ProfileItem> items)
        {
            try
            {
                List<ProfileItem> pl = new List<ProfileItem>();
                for (var i = 0; i < items.Count; i++)
                {
                    var item = items[i];
                    // Index is the slot's position after sorting, starting at 0.
                    item.Index = i;
                    if (i == items.Count - 1)
                    {
                        // DateTime.Today is read at call time, so the last slot ends at 23:59:59
                        // of the day the timetable is built, not of the date passed to
                        // LoadTimeTable.
                        item.EndTime = DateTime.Today.AddDays(1).AddSeconds(-1);
                    }
                    else
                    {
                        item.EndTime = items[i + 1].StartTime;
                    }

                    // Both times pass through "HH:mm:ss" text, so any date part and any fraction
                    // of a second are dropped before the subtraction.
                    item.DurationInSeconds = TimeUtils.FormatToSeconds(item.EndTime.ToString("HH:mm:ss")) - TimeUtils.FormatToSeconds(item.StartTime.ToString("HH:mm:ss"));
                    pl.Add(item);
                }
                return pl;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(ChannelIndex, "Database FormatTimeTable " + ex, LogMode.Error, SourceThread.Player);
                return items;
            }
        }

        private bool AddProfile(ProfileItem profile, DateTime date)
        {
            // A profile counts for the given date if its weekday flag is set and its start date is
            // on or before that date.
            if (TimeUtils.ValidToday(date.DayOfWeek, profile.ValidMonday, profile.ValidTuesday, profile.ValidWednesday, profile.ValidThursday, profile.ValidFriday, profile.ValidSaturday, profile.ValidSunday))
            {
                // The comparison uses the full DateTime, time included. A start date whose time of
                // day is later than that of the given date on the same day counts as after it, and
                // the profile is rejected for that day.
                if (profile.StartDate <= date)
                {
                    if (profile.StartDate >= new DateTime())
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public List<PlayItem> LoadPlaylist(int playlistId)
        {
            try
            {
                using (var conn = OpenConnection())
                using (var cmd = conn.CreateCommand())
                {
                    // The inner join drops playlist items whose playitem has no library row with
                    // the same file name. Rows arrive in playtime order, and ReadTimedItems keeps
                    // that order when it assigns Index.
                    cmd.CommandText = "SELECT * FROM daily_playlist_item INNER JOIN library ON(daily_playlist_item.playitem = library.filename) WHERE daily_playlist_item.playlistid = @pid ORDER BY daily_playlist_item.playtime";
                    AddParam(cmd, "@pid", playlistId);
                    using (var reader = cmd.ExecuteReader())
                    {
                        // ReadTimedItems disposes the reader. Its items carry PLAYTIME and
                        // FromProfileId 0, but no weekday flags or TIMED value.
                        return ReadTimedItems(reader);
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(ChannelIndex, "Database Error LoadPlaylist " + ex, LogMode.Error, SourceThread.Player);
                return null;
            }
        }

        public List<TrackInfo> LoadEventTracks()
        {
            try
            {
                using (var conn = OpenConnection())
                using (var cmd = conn.CreateCommand())
                {
                    // Selects every playlist entry of the Events profile type across all profiles,
                    // ordered by PROFILE_ID, and maps each joined row to a TrackInfo of path,
                    // length, style id and hash.
                    cmd.CommandText = "SELECT * FROM PLAYLIST INNER JOIN LIBRARY ON(PLAYLIST.TRACK_ID = LIBRARY.TRACK_ID) WHERE(PROFILETYPE_ID = 3) ORDER BY PROFILE_ID ASC";
                    using (var reader = cmd.ExecuteReader())
                    {
                        return ReadTrackItems(reader);
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(ChannelIndex, "Database Error LoadPlaylist " + ex, LogMode.Error, SourceThread.Player);
                return null;
            }
        }

        public List<PlayItem> LoadPlaylist(int profileId, ProfileType profileTypeId, bool distinct, int playOrderId)
        {

            try
            {
                using (var conn = OpenConnection())
                using (var cmd = conn.CreateCommand())
                {
                    // With playOrderId 0 no play-order filter is applied; any other value
                    // restricts the rows to that PLAYORDER_ID. Only the Music and Events profile
                    // types set a query in this branch.
                    if (profileTypeId == ProfileType.Music)
                    {
                        if (playOrderId == 0)
                        {
                            cmd.CommandText = "SELECT * FROM PLAYLIST INNER JOIN LIBRARY ON (PLAYLIST.TRACK_ID = LIBRARY.TRACK_ID) WHERE (PROFILETYPE_ID = 1) AND (PLAYLIST.PROFILE_ID = @pid)";
                            AddParam(cmd, "@pid", profileId);
                        }
                        else
                        {
                            cmd.CommandText = "SELECT * FROM PLAYLIST INNER JOIN LIBRARY ON (PLAYLIST.TRACK_ID = LIBRARY.TRACK_ID) WHERE (PROFILETYPE_ID = 1) AND (PLAYLIST.PLAYORDER_ID = @poid) AND (PLAYLIST.PROFILE_ID = @pid)";
                            AddParam(cmd, "@poid", playOrderId);
                            AddParam(cmd, "@pid", profileId);
                        }
                    }
                    else if (profileTypeId == ProfileType.Events)
                    {
                        cmd.CommandText = "SELECT * FROM PLAYLIST INNER JOIN LIBRARY ON (PLAYLIST.TRACK_ID = LIBRARY.TRACK_ID) WHERE (PROFILETYPE_ID = 3) AND (PLAYLIST.PROFILE_ID = @pid)";
                        AddParam(cmd, "@pid", profileId);
                    }

                    using (var reader = cmd.ExecuteReader())
                    {
                        // Items load as unscheduled and without rules, so day flags, PLAYTIME and
                        // TIMED are not read and HasRule is an empty string.
                        return ReadPlayItems(reader, false, null);
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(ChannelIndex, "Database Error LoadPlaylist " + ex, LogMode.Error, SourceThread.Player);
                return null;
            }
        }

        public List<string> LoadReferencePlaylist(int profileId, ProfileType profileTypeId, bool distinct, int playOrderId)
        {

            try
            {
                using (var conn = OpenConnection())
                using (var cmd = conn.CreateCommand())
                {
                    // Uses the same filters as the PlayItem overload of LoadPlaylist but selects
                    // only REFERENCE. The two must change together for the reference list to match
                    // the loaded items.
                    if (profileTypeId == ProfileType.Music)
                    {
                        if (playOrderId == 0)
                        {
                            cmd.CommandText = "SELECT REFERENCE FROM PLAYLIST INNER JOIN LIBRARY ON (PLAYLIST.TRACK_ID = LIBRARY.TRACK_ID) WHERE (PROFILETYPE_ID = 1) AND (PLAYLIST.PROFILE_ID = @pid)";
                            AddParam(cmd, "@pid", profileId);
                        }
                        else
                        {
                            cmd.CommandText = "SELECT REFERENCE FROM PLAYLIST INNER JOIN LIBRARY ON (PLAYLIST.TRACK_ID = LIBRARY.TRACK_ID) WHERE (PROFILETYPE_ID = 1) AND (PLAYLIST.PLAYORDER_ID = @poid) AND (PLAYLIST.PROFILE_ID = @pid)";
                            AddParam(cmd, "@poid", playOrderId);
                            AddParam(cmd, "@pid", profileId);
                        }
                    }
                    else if (profileTypeId == ProfileType.Events)
                    {
                        cmd.CommandText = "SELECT REFERENCE FROM PLAYLIST INNER JOIN LIBRARY ON (PLAYLIST.TRACK_ID = LIBRARY.TRACK_ID) WHERE (PROFILETYPE_ID = 3) AND (PLAYLIST.PROFILE_ID = @pid)";
                        AddParam(cmd, "@pid", profileId);
                    }

                    using (var reader = cmd.ExecuteReader())
                    {
                        return ReadReference(reader);
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(ChannelIndex, "Database Error LoadPlaylist " + ex, LogMode.Error, SourceThread.Player);
                return null;
            }
        }

        public List<PlayItem> LoadAdverts(ITriggers rules)
        {
            try
            {
                using (var conn = OpenConnection())
                using (var cmd = conn.CreateCommand())
                {
                    // @from and @to are both today's date, so a schedule row must span today to be
                    // returned.
                    DateTime date = DateTime.Now.Date;
                    AddParam(cmd, "@from", date);
                    AddParam(cmd, "@to", date);
                    // Schedule types 3 and 5 are left to LoadVisuals. Only untimed rows are loaded
                    // here, and LoadTimedAdverts takes TIMED = 1.
                    cmd.CommandText = "SELECT * FROM ADVERT_SCHEDULE INNER JOIN LIBRARY ON (ADVERT_SCHEDULE.FILENAME = LIBRARY.FILENAME) WHERE VALIDFROM <= @from AND VALIDTO >= @to AND SCHEDULETYPEID <> 3 AND ADVERT_SCHEDULE.SCHEDULETYPEID <> 5 AND TIMED = 0  ORDER BY PLAYTIME, TIMED DESC";
                    using (var reader = cmd.ExecuteReader())
                    {
                        // Scheduled loading reads the day flags, PLAYTIME and TIMED from the
                        // ADVERT_SCHEDULE columns, and each item's HasRule comes from rules,
                        // looked up by file name.
                        return ReadPlayItems(reader, true, rules);
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(ChannelIndex, "Database Error LoadAdverts " + ex, LogMode.Error, SourceThread.Player);
                return null;
            }
        }

        public List<PlayItem> LoadTimedAdverts()
        {
            try
            {
                using (var conn = OpenConnection())
                using (var cmd = conn.CreateCommand())
                {
                    DateTime date = DateTime.Now.Date;
                    AddParam(cmd, "@from", date);
                    AddParam(cmd, "@to", date);
                    // Uses the same date window and schedule-type filter as LoadAdverts but takes
                    // only TIMED = 1 rows. They load without rules, so HasRule is an empty string.
                    cmd.CommandText = "SELECT * FROM ADVERT_SCHEDULE INNER JOIN LIBRARY ON (ADVERT_SCHEDULE.FILENAME = LIBRARY.FILENAME) WHERE VALIDFROM <= @from AND VALIDTO >= @to AND SCHEDULETYPEID <> 3 AND ADVERT_SCHEDULE.SCHEDULETYPEID <> 5 AND TIMED = 1 ORDER BY PLAYTIME, TIMED DESC";
                    using (var reader = cmd.ExecuteReader())
                    {
                        return ReadPlayItems(reader, true, null);
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(ChannelIndex, "Database Error LoadAdverts " + ex, LogMode.Error, SourceThread.Player);
                return null;
            }
        }

        public List<PlayItem> LoadVisuals(ProfileType visualType, int profileId, ITriggers rules)
        {
            try
            {
                using (var conn = OpenConnection())
                using (var cmd = conn.CreateCommand())
                {
                    // A profile id of 0 loads every type-3 visual schedule of media type 3, with
                    // no profile filter.
                    if (profileId == 0)
                    {
                        // visualType plays no part in this branch because the query has no profile
                        // filter. The join to MEDIATYPE keeps only library rows whose media type
                        // has a row in that table.
                        cmd.CommandText = "SELECT * FROM ADVERT_SCHEDULE INNER JOIN LIBRARY ON (ADVERT_SCHEDULE.FILENAME = LIBRARY.FILENAME) INNER JOIN MEDIATYPE ON (LIBRARY.MEDIATYPE_ID = MEDIATYPE.MEDIATYPE_ID) WHERE (MEDIATYPE.MEDIATYPE_ID = 3) AND (ADVERT_SCHEDULE.SCHEDULETYPEID = 3)";
                    }
                    else
                    {
                        // Primary visuals use schedule type 3 with profile type 6, and secondary
                        // visuals use schedule type 5 with profile type 7. Both are ordered by
                        // ORDERINDEX.
                        cmd.CommandText = visualType == ProfileType.PrimaryVisuals ? "SELECT * FROM PROFILE INNER JOIN ADVERT_SCHEDULE ON (PROFILE.PROFILE_ID = ADVERT_SCHEDULE.SCHEDULE_ID) INNER JOIN LIBRARY ON (ADVERT_SCHEDULE.FILENAME = LIBRARY.FILENAME) WHERE (ADVERT_SCHEDULE.SCHEDULETYPEID = 3 AND PROFILE.PROFILETYPE_ID = 6 AND PROFILE.PROFILE_ID = @pid) ORDER BY ADVERT_SCHEDULE.ORDERINDEX" : "SELECT * FROM PROFILE INNER JOIN ADVERT_SCHEDULE ON (PROFILE.PROFILE_ID = ADVERT_SCHEDULE.SCHEDULE_ID) INNER JOIN LIBRARY ON (ADVERT_SCHEDULE.FILENAME = LIBRARY.FILENAME) WHERE (ADVERT_SCHEDULE.SCHEDULETYPEID = 5 AND PROFILE.PROFILETYPE_ID = 7 AND PROFILE.PROFILE_ID = @pid) ORDER BY ADVERT_SCHEDULE.ORDERINDEX";
                        AddParam(cmd, "@pid", profileId);
                    }
                    using (var reader = cmd.ExecuteReader())
                    {
                        return ReadPlayItems(reader, true, rules); // true = scheduled
                    }
                }
            }
            catch (Exception)
            {
                // Unlike the other loaders, this catch writes no log, so a failure shows up only
                // as a null result.
                return null;
            }
        }

        public List<PlayItem> LoadDistinctAdverts()
        {
            try
            {
                using (var conn = OpenConnection())
                using (var cmd = conn.CreateCommand())
                {
                    // DISTINCT * drops only rows that are identical in every column. Rows arrive
                    // in artist order, and the result keeps that order.
                    cmd.CommandText = "SELECT DISTINCT * FROM LIBRARY WHERE(MEDIATYPE_ID = 2) OR (MEDIATYPE_ID = 7) ORDER BY ARTIST";

                    using (var reader = cmd.ExecuteReader())
                    {
                        List<PlayItem> adverts = new List<PlayItem>();

                        if (reader != null)
                        {
                            var index = 0;
                            while (reader.Read())
                            {
                                // Form item and add to list
                                PlayItem item = LoadPlayItemFromReader(reader, MusicExceptionType.Normal, null, null, 0, false);
                                
                                // Items are built here directly rather than through ReadPlayItems,
                                // so no rule lookup runs and HasRule is never assigned. Rows
                                // without a file name are skipped, and Index counts only the items
                                // kept.
                                if (item != null && !string.IsNullOrEmpty(item.FileName))
                                {
                                    item.Index = index++;
                                    adverts.Add(item);
                                }
                            }
                        }
                        else
                        {
                            LogWriter.WriteLine(ChannelIndex, "No adverts for distinct list", LogMode.Error, SourceThread.Player);
                        }
                        return adverts;
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(ChannelIndex, "Database Error LoadLibrary() " + ex, LogMode.Error, SourceThread.Player);
                return null;
            }
        }

        public List<PlayItem> LoadLibrary(ITriggers rules)
        {
            try
            {
                using (var conn = OpenConnection())
                using (var cmd = conn.CreateCommand())
                {
                    // Shares its query with LoadDownloads, so rows with the highest MEDIATYPE_ID
                    // come first. Each row becomes an unscheduled item whose HasRule is looked up
                    // from rules when rules is given.
                    cmd.CommandText = SqlSelectDistinctTracksAndAdverts;

                    using (var reader = cmd.ExecuteReader())
                    {
                        return ReadPlayItems(reader, false, rules);
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(ChannelIndex, "Database Error LoadLibrary() " + ex, LogMode.Error, SourceThread.Player);
                return null;
            }
        }

        public List<TrackInfo> LoadDownloads()
        {
            try
            {
                using (var conn = OpenConnection())
                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandText = SqlSelectDistinctTracksAndAdverts;

                    using (var reader = cmd.ExecuteReader())
                    {
                        // Reads the same rows as LoadLibrary, mapped to TrackInfo records of path,
                        // length, style id and hash.
                        return ReadTrackItems(reader);
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(ChannelIndex, "Database Error LoadLibrary() " + ex, LogMode.Error, SourceThread.Player);
                return null;
            }
        }

        public int PlaylistCount(string id)
        {
            try
            {
                using (var conn = OpenConnection())
                using (var cmd = conn.CreateCommand())
                {
                    // Counts distinct artists in the music profile, not tracks; for example, a
                    // profile of ten tracks by two artists gives 2.
                    cmd.CommandText = "SELECT COUNT(DISTINCT LIBRARY.ARTIST) AS COUNTER FROM PLAYLIST INNER JOIN LIBRARY ON(PLAYLIST.TRACK_ID = LIBRARY.TRACK_ID) WHERE(PROFILETYPE_ID = 1) AND(PLAYLIST.PROFILE_ID = @pid)";
                    AddParam(cmd, "@pid", id);
                    using (var reader = cmd.ExecuteReader())
                    {
                        if (reader.Read()) return Convert.ToInt32(reader["COUNTER"]);
                    }
                }
                // Returns 0 both when nothing matches and on error.
                return 0;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(ChannelIndex, "Database Error RecordCount() " + ex, LogMode.Error, SourceThread.Ui);
                return 0;
            }
        }

        public int ProfileCount(string id)
        {
            try
            {
                using (var conn = OpenConnection())
                using (var cmd = conn.CreateCommand())
                {
                    // Counts the profile's playlist rows of every profile type. COUNT(*) yields
                    // exactly one row, so a 0 returned without an error logged means the profile
                    // has no entries.
                    cmd.CommandText = "SELECT COUNT(*) AS COUNTER FROM Profile INNER JOIN Playlist ON Profile.profile_id = Playlist.profile_id WHERE Profile.profile_id = @pid;";
                    AddParam(cmd, "@pid", id);
                    using (var reader = cmd.ExecuteReader())
                    {
                        if (reader.Read()) return Convert.ToInt32(reader["COUNTER"]);
                    }
                }
                return 0;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(ChannelIndex, "Database Error RecordCount() " + ex, LogMode.Error, SourceThread.Ui);
                return 0;
            }
        }

        public List<string> ProfileRefs(string id)
        {
            List<string> found = new List<string>();
            try
            {
                using (var conn = OpenConnection())
                using (var cmd = conn.CreateCommand())
                {
                    // The joins mean entries whose track_id has no library row add nothing.
                    // Convert.ToString turns a NULL reference into an empty string instead of
                    // throwing.
                    cmd.CommandText = "SELECT reference FROM Profile INNER JOIN Playlist ON Profile.profile_id = Playlist.profile_id INNER JOIN library ON playlist.track_id = library.track_id WHERE Profile.profile_id = @pid;";
                    AddParam(cmd, "@pid", id);
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            found.Add(Convert.ToString(reader["reference"]));
                        }
                    }
                }
                return found;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(ChannelIndex, "Database Error RecordCount() " + ex, LogMode.Error, SourceThread.Ui);
                // Returns an empty list, not null, on error.
                return new List<string>();
            }
        }

        /// <summary>
        /// Shared by LoadLibrary and LoadDownloads, so both read the same rows in the same order.
        /// </summary>
        private static readonly string SqlSelectDistinctTracksAndAdverts = "SELECT DISTINCT * FROM LIBRARY ORDER BY LIBRARY.MEDIATYPE_ID DESC";
        private static readonly string SqlExcludeExceptionStyles = "(library.genre1 != 'Christmas' COLLATE NOCASE) AND (library.genre1 != 'advert' COLLATE NOCASE) AND (library.genre1 != 'silence' COLLATE NOCASE) AND (library.genre1 != 'visual' COLLATE NOCASE) AND (library.genre1 != 'stabs' COLLATE NOCASE) AND (library.genre1 != 'sport' COLLATE NOCASE)";

        /// <summary>
        /// These six genres are the same ones the energy queries exclude in SQL, so the two lists
        /// must be kept in step.
        /// </summary>
        public static string[] ExceptionStyles = { "ADVERT", "CHRISTMAS", "SILENCE", "VISUAL", "STABS", "SPORT" };
        public static string[] ExceptionStylesExcludingChristmas = { "ADVERT", "SILENCE", "VISUAL", "STABS", "SPORT" };

        /// <summary>
        /// The BPM pair is replaced by the three-argument LoadRecords, and ###PARAMS### by the
        /// two-argument one.
        /// </summary>
        private const string BpmParameterLow = "###PARAMSLOW###";
        private const string BpmParameterHigh = "###PARAMSHIGH###";
        private const string IntParameter = "###PARAMS###";
        private const string DateFromParameter = "###DATEFROMTODAY###";
        private const string DateToParameter = "###DATETOTODAY###";

        /// <summary>
        /// The caller owns the returned reader. Disposing it also closes the connection because of
        /// CloseConnection. Returns null if opening or executing fails.
        /// </summary>
        private SqliteDataReader LoadRecords(string query)
        {
            try
            {
                var conn = OpenConnection();
                var cmd = conn.CreateCommand();
                cmd.CommandText = query;
                // CloseConnection ties the connection's lifetime to the reader, so the caller must
                // dispose the reader or the connection stays open.
                return cmd.ExecuteReader(System.Data.CommandBehavior.CloseConnection);
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(ChannelIndex, "Database Error LoadRecords() " + ex, LogMode.Error, SourceThread.Player);
                return null;
            }
        }

        /// <summary>
        /// The placeholder is replaced textually, not bound. The value is trimmed and its single
        /// quotes are doubled.
        /// </summary>
        public SqliteDataReader LoadRecords(string query, string args)
        {
            try
            {
                var conn = OpenConnection();
                var cmd = conn.CreateCommand();
                // String.Replace swaps every occurrence of the token. The value gets no quotes of
                // its own, so a query that needs a string literal must put quotes around the token
                // itself. An args value of " 5 " is inserted as 5.
                cmd.CommandText = query.Replace(IntParameter, ConvertStringToVarChar2(args));
                return cmd.ExecuteReader(System.Data.CommandBehavior.CloseConnection);
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(ChannelIndex, "Database Error LoadRecords() " + ex, LogMode.Error, SourceThread.Player);
                return null;
            }
        }

        /// <summary>
        /// Both BPM placeholders are replaced as text after the same trimming and quote doubling.
        /// </summary>
        public SqliteDataReader LoadRecords(string query, string params1, string params2)
        {
            try
            {
                var conn = OpenConnection();
                var cmd = conn.CreateCommand();
                // Each token is replaced everywhere it appears, low first and then high, before
                // the text is executed.
                query = query.Replace(BpmParameterLow, ConvertStringToVarChar2(params1));
                query = query.Replace(BpmParameterHigh, ConvertStringToVarChar2(params2));
                cmd.CommandText = query;
                return cmd.ExecuteReader(System.Data.CommandBehavior.CloseConnection);
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(ChannelIndex, "Database Error LoadRecords() " + ex, LogMode.Error, SourceThread.Player);
                return null;
            }
        }

        public PlayItem LoadReference(string reference)
        {
            try
            {
                using (var conn = OpenConnection())
                using (var cmd = conn.CreateCommand())
                {
                    // LIMIT 1 means the loop below runs at most once. When no row has the
                    // reference, item stays null and null is returned.
                    cmd.CommandText = "SELECT DISTINCT * FROM LIBRARY WHERE (REFERENCE = @ref) LIMIT 1";
                    AddParam(cmd, "@ref", reference);
                    PlayItem item = null;
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // LoadPlayItem swallows its own mapping errors, so a row that fails
                            // part way still yields an item holding only the fields read before
                            // the failure.
                            item = LoadPlayItemFromReader(reader, MusicExceptionType.Normal, null, null, 0, false);
                        }
                    }
                    return item;
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(ChannelIndex, "Database Error LoadReference " + ex, LogMode.Error, SourceThread.Player);
                return null;
            }
        }

        public List<PlayItem> LoadArtist(string artist)
        {
            try
            {
                using (var conn = OpenConnection())
                using (var cmd = conn.CreateCommand())
                {
                    // The C# literal '\\' gives SQL a single backslash as the escape character.
                    // For example, "AC_DC" is bound as "%AC\_DC%", so the underscore matches only
                    // itself. SQLite's LIKE ignores ASCII case by default, so the match is
                    // case-insensitive.
                    cmd.CommandText = "SELECT * FROM LIBRARY WHERE ARTIST LIKE @artist ESCAPE '\\' ORDER BY ARTIST";
                    // % and _ are escaped so the user's text matches literally, and it is wrapped
                    // in % for a contains match.
                    var safeArtist = "%" + (artist ?? "").Replace("%", "\\%").Replace("_", "\\_") + "%";
                    AddParam(cmd, "@artist", safeArtist);
                    using (var reader = cmd.ExecuteReader())
                    {
                        return ReadPlayItems(reader, false, null);
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(ChannelIndex, "Database Error LoadReference " + ex, LogMode.Error, SourceThread.Player);
                return null;
            }
        }

        public List<PlayItem> LoadEra(string era)
        {
            try
            {
                using (var conn = OpenConnection())
                using (var cmd = conn.CreateCommand())
                {
                    // ERA is matched exactly, so a decade name such as "1980" from GetEras finds
                    // only rows stored as 1980, not those stored as 1987.
                    cmd.CommandText = "SELECT * FROM LIBRARY WHERE ERA = @era ORDER BY ARTIST";
                    AddParam(cmd, "@era", era);
                    using (var reader = cmd.ExecuteReader())
                    {
                        return ReadPlayItems(reader, false, null);
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(ChannelIndex, "Database Error Era " + ex, LogMode.Error, SourceThread.Player);
                return null;
            }
        }

        public List<PlayItem> LoadGenre(string genre)
        {
            try
            {
                using (var conn = OpenConnection())
                using (var cmd = conn.CreateCommand())
                {
                    // Uses =, which is case-sensitive under SQLite's default collation, unlike the
                    // upper-cased comparison in GetStyles. A name returned by GetStyles still
                    // matches because it is the stored value.
                    cmd.CommandText = "SELECT * FROM LIBRARY WHERE GENRE1 = @g ORDER BY ARTIST";
                    AddParam(cmd, "@g", genre);
                    using (var reader = cmd.ExecuteReader())
                    {
                        return ReadPlayItems(reader, false, null);
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(ChannelIndex, "Database Error Genre " + ex, LogMode.Error, SourceThread.Player);
                return null;
            }
        }

        public List<PlayItem> LoadTitle(string title)
        {
            try
            {
                using (var conn = OpenConnection())
                using (var cmd = conn.CreateCommand())
                {
                    // ESCAPE applies to the whole concatenated pattern. For example, "50%" is
                    // bound as "50\%" and matches titles that start with the literal text 50%.
                    cmd.CommandText = "SELECT * FROM LIBRARY WHERE TITLE LIKE @title || '%' ESCAPE '\\' ORDER BY TITLE";
                    // Escaped the same way; the query appends % for a prefix match.
                    var safeTitle = (title ?? "").Replace("%", "\\%").Replace("_", "\\_");
                    AddParam(cmd, "@title", safeTitle);
                    using (var reader = cmd.ExecuteReader())
                    {
                        return ReadPlayItems(reader, false, null);
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(ChannelIndex, "Database Error Title " + ex, LogMode.Error, SourceThread.Player);
                return null;
            }
        }

        public List<PlayItem> LoadSkins()
        {
            try
            {
                using (var conn = OpenConnection())
                using (var cmd = conn.CreateCommand())
                {
                    // With no wildcard, LIKE matches only artists equal to SKIN ignoring ASCII
                    // case, so "Skin" and "skin" also qualify.
                    cmd.CommandText = "SELECT * FROM LIBRARY WHERE ARTIST LIKE 'SKIN' ORDER BY ARTIST";
                    using (var reader = cmd.ExecuteReader())
                    {
                        return ReadPlayItems(reader, false, null);
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(ChannelIndex, "Database Error Skins " + ex, LogMode.Error, SourceThread.Player);
                return null;
            }
        }

        public List<QueryRecord> GetStyles()
        {
            List<QueryRecord> list = new List<QueryRecord>();
            try
            {
                using (var conn = OpenConnection())
                using (var cmd = conn.CreateCommand())
                {
                    // GENRE1_ID is not grouped, so SQLite takes it from one of the rows in each
                    // genre group. COUNT(TRACK_ID) skips rows whose TRACK_ID is NULL.
                    cmd.CommandText = "SELECT GENRE1, GENRE1_ID, COUNT(TRACK_ID) AS TOTALTRACKS FROM LIBRARY GROUP BY GENRE1";

                    using (var reader = cmd.ExecuteReader())
                    {
                        if (reader != null)
                        {
                            while (reader.Read())
                            {
                                // A NULL GENRE1 cannot be cast to string. The exception leaves the
                                // loop, and the outer catch returns the styles gathered so far.
                                string name = (string)reader["GENRE1"];
                                bool skipStyle = false;
                                // The empty-name test sits inside the loop but still runs on the
                                // first pass, because ExceptionStyles is not empty.
                                foreach (string exception in ExceptionStyles)
                                {
                                    // Both sides are upper-cased, so stored genres "advert" and
                                    // "Advert" are skipped alike.
                                    if (exception.ToUpper() == name.ToUpper())
                                    {
                                        skipStyle = true;
                                        break;
                                    }

                                    if (string.IsNullOrEmpty(name.Trim()))
                                    {
                                        skipStyle = true;
                                        break;
                                    }
                                }

                                if (!skipStyle)
                                {
                                    // A missing or non-numeric GENRE1_ID leaves the style id at 0
                                    // instead of dropping the style.
                                    var styleId = 0;
                                    try
                                    {
                                        styleId = Convert.ToInt32(reader["GENRE1_ID"]);
                                    }
                                    catch { }
                                    QueryRecord record = new QueryRecord(name, Convert.ToInt32(reader["TOTALTRACKS"]), styleId)
                                    {
                                        Selected = false
                                    };
                                    list.Add(record);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(ChannelIndex, "Database Error GetStyles() " + ex, LogMode.Error, SourceThread.Player);
                return list;
            }
            return list;
        }

        public List<QueryRecord> GetEras()
        {
            List<QueryRecord> list = new List<QueryRecord>();
            try
            {
                using (var conn = OpenConnection())
                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandText = "SELECT DISTINCT ERA, COUNT(TRACK_ID) AS TOTALTRACKS FROM LIBRARY GROUP BY ERA";

                    using (var reader = cmd.ExecuteReader())
                    {
                        if (reader != null)
                        {
                            string prevName = "";
                            int prevId = 0;
                            while (reader.Read())
                            {
                                // Rows whose ERA is "0" are skipped entirely, and their tracks are
                                // not counted in any decade.
                                string name = (string)reader["ERA"];
                                if (name == "0") continue;
                                // Folds a year into its decade, so "1987" becomes "1980". Eras
                                // shorter than three characters throw, and the catch then returns
                                // the list built so far.
                                name = name.Substring(0, 3) + "0";
                                QueryRecord record = new QueryRecord(name, Convert.ToInt32(reader["TOTALTRACKS"]));
                                // Only the previous row is compared, so merging relies on GROUP BY
                                // returning eras of one decade next to each other. prevId is the
                                // count of records added, so prevId - 1 is the last record.
                                if (name == prevName)
                                {
                                    // Example: rows "1981" with 4 tracks and "1987" with 6 both
                                    // become "1980". The first is added with 4, then the second
                                    // adds 6 to it, giving one "1980" record of 10 tracks.
                                    list[prevId - 1].TrackCount = list[prevId - 1].TrackCount + record.TrackCount;
                                }
                                else
                                {
                                    list.Add(record);
                                    prevName = name;
                                    prevId = prevId + 1;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(ChannelIndex, "Database Error GetStyles() " + ex, LogMode.Error, SourceThread.Player);
                return list;
            }
            return list;
        }

        public List<QueryRecord> GetBpms()
        {
            List<QueryRecord> list = new List<QueryRecord>();
            try
            {
                // Each band runs its own query on its own connection, and a failed band comes back
                // from GetBpmRange with count 0 and is left out below. Both bounds are inclusive,
                // so a BPM of exactly 90 is counted in Low and in Medium, and 115 in Medium and in
                // High.
                QueryRecord recLow = GetBpmRange("SELECT COUNT(TRACK_ID) AS TOTALTRACKS FROM LIBRARY WHERE (BPM >= @lo) AND (BPM <= @hi)", "Low", ("0"), ("90"));
                QueryRecord recMedium = GetBpmRange("SELECT COUNT(TRACK_ID) AS TOTALTRACKS FROM LIBRARY WHERE (BPM >= @lo) AND (BPM <= @hi)", "Medium", ("90"), ("115"));
                QueryRecord recHigh = GetBpmRange("SELECT COUNT(TRACK_ID) AS TOTALTRACKS FROM LIBRARY WHERE (BPM >= @lo) AND (BPM <= @hi)", "High", ("115"), ("999"));
                // Ranges with no tracks are left out of the list.
                if (recLow.TrackCount > 0) list.Add(recLow);
                if (recMedium.TrackCount > 0) list.Add(recMedium);
                if (recHigh.TrackCount > 0) list.Add(recHigh);
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(ChannelIndex, "Database Error GetStyles() " + ex, LogMode.Error, SourceThread.Player);
                return list;
            }
            return list;
        }

        private QueryRecord GetBpmRange(string sql, string name, string low, string high)
        {
            // On error or an empty result, an unnamed record with count 0 is returned.
            QueryRecord record = new QueryRecord("", 0);
            try
            {
                using (var conn = OpenConnection())
                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandText = sql;
                    AddParam(cmd, "@lo", low);
                    AddParam(cmd, "@hi", high);

                    using (var reader = cmd.ExecuteReader())
                    {
                        if (reader != null)
                        {
                            // COUNT returns a single row, so the loop assigns once. The record
                            // carries the band name only when the query succeeds.
                            while (reader.Read())
                            {
                                record = new QueryRecord(name, Convert.ToInt32(reader["TOTALTRACKS"]));
                            }
                        }
                    }
                }
                return record;
            }
            catch
            {
                // Nothing is logged here; the caller sees only an unnamed record with a count of
                // 0.
                return record;
            }
        }

        private ProfileItem LoadProfileItem(SqliteDataReader reader)
        {
            try
            {
                // Every field uses a direct cast, so a NULL, or a value boxed as another type such
                // as a long where an int is cast, throws. The whole row is then logged and
                // returned as null.
                ProfileItem profile = new ProfileItem()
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
                // Replaces the BPMSTEP value read above, so every returned profile has BpmOrder 0.
                // The read still makes a row without a usable BPMSTEP fail.
                profile.BpmOrder = 0;
                // PLAYORDER is read after the initializer but inside the same try, so a failure
                // here also drops the row.
                profile.PlayOrder = (string)reader["PLAYORDER"];
                profile.PlayList = null;
                return profile;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(ChannelIndex, "LoadProfileItem " + ex, LogMode.Error, SourceThread.Player);
                return null;
            }
        }

        public PlayItem LoadPlayItem(SqliteDataReader reader, int fromProfileId, bool scheduled)
        {
            // The item is created before the try, so a row that fails still returns an item. It
            // has Status Undetermined, and every field after the failing one keeps its default.
            PlayItem item = new PlayItem()
            {
                Status = DownloadFileStatus.Undetermined.ToString()
            };
            try
            {
                // FILENAME is read late, so a failure on any earlier field also skips FileName.
                // The Read helpers then drop the item because they require a file name.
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
                try
                {
                    // these are added to catch cases where the field does not exist (instances on old playlist file which has no copy)
                    item.ForcePlayLogging = (bool)reader["LOGPLAY"];
                    item.HasArtwork = (bool)reader["HASARTWORK"];
                    item.Md5Sum = (string)reader["FILEHASH"];
                    item.DurationInMs = Convert.ToInt32(reader["DURATIONMS"]);
                }
                catch
                {
                    // A failure on any of these four leaves the later ones unread, and only Md5Sum
                    // is reset, to an empty string.
                    item.Md5Sum = "";
                }
                try
                {
                    // Day flags, play time and TIMED exist only on schedule rows, so they are read
                    // only for scheduled loads. If they are missing, the failure is logged at
                    // debug level and the item is kept.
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
                catch (Exception ex)
                {
                    LogWriter.WriteLine(ChannelIndex, "LoadProfileItem " + ex, LogMode.Debug, SourceThread.Player);
                }
                // Reached only when everything above succeeded; after an earlier failure,
                // FromProfileId keeps PlayItem's default.
                item.FromProfileId = fromProfileId;

            }
            catch
            {
            }

            return item;
        }

        public PlayItem LoadTimedPlayItem(SqliteDataReader reader, int fromProfileId)
        {
            // Uses the same mapping as LoadPlayItem but without weekday flags or TIMED, and
            // PLAYTIME is required rather than scheduled-only. A change to a shared column must be
            // made in both methods.
            PlayItem item = new PlayItem()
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
                // A missing or unconvertible PLAYTIME also skips FromProfileId and the optional
                // fields, because they follow it in the same try.
                item.PlayTimeInSeconds = Convert.ToInt32(reader["PLAYTIME"]);
                item.FromProfileId = fromProfileId;
                try
                {
                    // these are added to catch cases where the field does not exist (instances on old playlist file which has no copy)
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
        /// Returns null only when LoadPlayItem itself throws. A Favorites type marks the item as a
        /// favourite, and an Exceptions type disables it. Either list, when given, overrides that
        /// flag with a per-reference lookup.
        /// </summary>
        private PlayItem LoadPlayItemFromReader(SqliteDataReader reader, MusicExceptionType musicType, string[] tracksDisabled, string[] tracksFavorite, int fromProfileId, bool scheduled)
        {
            PlayItem item;
            try
            {
                // LoadPlayItem catches its own mapping errors, so this catch sees only exceptions
                // from outside them, such as building the PlayItem itself.
                item = LoadPlayItem(reader, fromProfileId, scheduled);
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(ChannelIndex, "LoadProfileItem " + ex, LogMode.Error, SourceThread.Player);
                return null;
            }

            if (musicType == MusicExceptionType.Favorites) item.Favorite = true;
            // Enabled is always reassigned, while Favorite is only ever set to true by the type
            // check. Each caller in this class passes Normal and no lists, so their items come out
            // enabled. Example: type Exceptions with a disabled list that lacks the reference
            // first gives Enabled false, then true.
            item.Enabled = !(musicType == MusicExceptionType.Exceptions);
            if (tracksDisabled != null)
                item.Enabled = !CheckExceptions(tracksDisabled, item.Reference);
            if (tracksFavorite != null)
                item.Favorite = CheckExceptions(tracksFavorite, item.Reference);

            return item;
        }

        private PlayItem LoadTimedItemFromReader(SqliteDataReader reader, int fromProfileId)
        {
            PlayItem item;
            try
            {
                item = LoadTimedPlayItem(reader, fromProfileId);
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(ChannelIndex, "LoadProfileItem " + ex, LogMode.Error, SourceThread.Player);
                return null;
            }
            return item;
        }

        private bool CheckExceptions(string[] exceptList, string checkItem)
        {
            if (exceptList == null) return false;
            // The reference "0" never counts as listed.
            if (checkItem == "0") return false;
            // Matching is exact and case-sensitive, so a reference that differs from a list entry
            // only in case is not counted as listed.
            foreach (string exception in exceptList)
                if (exception == checkItem) return true;
            return false;
        }

        public List<InterruptItem> LoadInterrupts()
        {
            try
            {
                using (var conn = OpenConnection())
                using (var cmd = conn.CreateCommand())
                {
                    // All rows are read with no ORDER BY, so the order of the returned interrupts
                    // is not fixed.
                    cmd.CommandText = "SELECT * FROM INTERRUPTS";

                    using (var reader = cmd.ExecuteReader())
                    {
                        return ReadInterruptItems(reader);
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(ChannelIndex, "Database Error LoadInterrupts " + ex, LogMode.Error, SourceThread.Player);
                return null;
            }
        }

        private List<InterruptItem> ReadInterruptItems(SqliteDataReader reader)
        {
            try
            {
                // Every Read* helper disposes the reader it is given.
                if (reader == null) return null;
                List<InterruptItem> list = new List<InterruptItem>();

                using (reader)
                {
                    while (reader.Read())
                    {
                        try
                        {
                            // COMMAND_ID must hold a PlayerCommands name, matched ignoring case.
                            // An unknown name or a non-string value throws, and only that row is
                            // logged by message and skipped. Convert.ToString turns a NULL ARGS,
                            // ASSET_ID or INTERRUPT into an empty string.
                            InterruptItem item = new InterruptItem
                            {
                                DirectionId = Convert.ToInt32(reader["DIRECTION"]),
                                InterruptType = Convert.ToInt32(reader["INTERRUPT_TYPE"]),
                                CommandId = (PlayerCommands)Enum.Parse(typeof(PlayerCommands), (string)reader["COMMAND_ID"], true),
                                CommandArgs = Convert.ToString(reader["ARGS"]),
                                AssetId = Convert.ToString(reader["ASSET_ID"]),
                                Interrupt = Convert.ToString(reader["INTERRUPT"]),
                            };
                            list.Add(item);
                        }
                        catch (Exception ex)
                        {
                            LogWriter.WriteLine(ChannelIndex, "Interrupt " + ex.Message, LogMode.Error, SourceThread.Player);

                        }
                    }
                }

                return list;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(ChannelIndex, "Database Error ReadInterruptItems " + ex, LogMode.Error, SourceThread.Player);
                return null;
            }
        }

        private List<PlayItem> ReadTimedItems(SqliteDataReader reader)
        {
            try
            {
                if (reader == null) return null;
                List<PlayItem> list = new List<PlayItem>();

                using (reader)
                {
                    var index = 0;
                    while (reader.Read())
                    {
                        // Every timed item from this path gets FromProfileId 0.
                        PlayItem item = LoadTimedItemFromReader(reader, 0);
                        // Rows without a file name are dropped, and Index counts only the items
                        // kept, so it stays gap-free.
                        if (item != null && !string.IsNullOrEmpty(item.FileName))
                        {
                            item.Index = index++;
                            list.Add(item);
                        }
                    }
                }

                return list;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(ChannelIndex, "Database Error ReadPlayItems " + ex, LogMode.Error, SourceThread.Player);
                return null;
            }
        }

        private List<PlayItem> ReadPlayItems(SqliteDataReader reader, bool scheduled, ITriggers rules)
        {
            try
            {
                if (reader == null) return null;
                List<PlayItem> list = new List<PlayItem>();

                using (reader)
                {

                    var index = 0;
                    while (reader.Read())
                    {
                        PlayItem item = LoadPlayItemFromReader(reader, MusicExceptionType.Normal, null, null, 0, scheduled);
                        if (item != null)
                        {
                            // Rules are looked up by file name. With no rules, HasRule is an empty
                            // string.
                            item.HasRule = rules == null ? "" : rules.Rule(item.FileName);
                            if (!string.IsNullOrEmpty(item.FileName))
                            {
                                item.Index = index++;
                                list.Add(item);
                            }
                        }
                    }
                }

                return list;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(ChannelIndex, "Database Error ReadPlayItems " + ex, LogMode.Error, SourceThread.Player);
                return null;
            }
        }

        private List<string> ReadReference(SqliteDataReader reader)
        {
            try
            {
                if (reader == null) return null;
                List<string> list = new List<string>();

                using (reader)
                {
                    while (reader.Read())
                    {
                        // A NULL REFERENCE cannot be cast to string. One such row ends the read,
                        // and the whole list comes back null from the catch.
                        string item = (string)reader["REFERENCE"];
                        list.Add(item);
                    }
                }

                return list;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(ChannelIndex, "Database Error ReadPlayItems " + ex, LogMode.Error, SourceThread.Player);
                return null;
            }
        }

        private List<TrackInfo> ReadTrackItems(SqliteDataReader reader)
        {
            try
            {
                if (reader == null) return null;
                List<TrackInfo> list = new List<TrackInfo>();

                using (reader)
                {
                    while (reader.Read())
                    {
                        // Builds "PATH/FILENAME"; a null PATH yields "/FILENAME".
                        string fileName = Convert.ToString((reader["PATH"])?.ToString() + "/" + (string)reader["FILENAME"]);
                        // Convert.ToInt64 and Convert.ToInt32 throw on a NULL value, so one row
                        // with a NULL FILELENGTH or GENRE1_ID ends the read and the whole list
                        // comes back null.
                        long fileLength = Convert.ToInt64(reader["FILELENGTH"]);
                        int styleId = Convert.ToInt32(reader["GENRE1_ID"]);
                        string md5Sum;
                        // Older databases may lack FILEHASH; an empty hash is used then.
                        try
                        {
                            md5Sum = Convert.ToString(reader["FILEHASH"]);
                        }
                        catch
                        {
                            md5Sum = "";
                        }

                        var item = new TrackInfo
                        { FileName = fileName, Length = fileLength, StyleId = styleId, Md5Sum = md5Sum };

                        list.Add(item);
                    }
                }

                return list;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(ChannelIndex, "Database Error ReadTrackItems " + ex, LogMode.Error, SourceThread.Player);
                return null;
            }
        }


        //////  ENERGY  ///////
        /// <summary>
        /// Loads Hydra system tracks with BPM
        /// </summary>
        /// <param name="energy"></param>
        public EnergyMapper LoadEnergyMap(EnergyMapper energy)
        {
            try
            {
                // A fresh mapper is filled and returned. Its bands come from EnergyMapper's
                // constructor, and each gets the number of library tracks, outside the excluded
                // genres, whose BPM lies between Min and Max inclusive.
                var myMap = new EnergyMapper();
                using (var conn = OpenConnection())
                using (var cmd = conn.CreateCommand())
                {
                    // The same command is reused for each band, so the parameters are cleared
                    // first; otherwise @lo and @hi would be added again.
                    for (int i = 0; i < myMap.Map.Count; i++)
                    {
                        cmd.Parameters.Clear();

                        // Counts only ordinary music, because the seeasonal, advert, silence,
                        // visual, stabs and sport genres are excluded case-insensitively.
                        cmd.CommandText = "SELECT count(bpm) as count FROM library WHERE (BPM >= @lo) AND (BPM <= @hi) AND (library.genre1 != 'Christmas' COLLATE NOCASE) AND (library.genre1 != 'advert' COLLATE NOCASE) AND (library.genre1 != 'silence' COLLATE NOCASE) AND (library.genre1 != 'visual' COLLATE NOCASE) AND (library.genre1 != 'stabs' COLLATE NOCASE) AND (library.genre1 != 'sport' COLLATE NOCASE)";
                        AddParam(cmd, "@lo", myMap.Map[i].Min);
                        AddParam(cmd, "@hi", myMap.Map[i].Max);

                        using (var reader = cmd.ExecuteReader())
                        {
                            if (reader != null)
                            {
                                while (reader.Read())
                                {
                                    // count(bpm) counts only rows with a non-NULL BPM and returns
                                    // a single row, so Count is set once per band.
                                    myMap.Map[i].Count = Convert.ToInt32(reader["count"]);
                                }
                            }
                        }
                    }
                }
                return myMap;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(ChannelIndex, "Database Error LoadInterrupts " + ex, LogMode.Error, SourceThread.Player);
                // On failure an empty new mapper is returned, not null.
                return new EnergyMapper();
            }
        }

        /// <summary>
        /// Loads hydra system tracks with BPM
        /// </summary>
        /// <param name="energy"></param>
        /// <param name="index"></param>
        public List<PlayItem> LoadPlaylist(EnergyMapper energy, int index)
        {
            try
            {
                // The index goes through CheckIndex before the map is read.
                index = energy.CheckIndex(index);
                // Min and Max are used inclusively with the same genre exclusions as
                // LoadEnergyMap. A band's Count therefore matches the rows this query returns with
                // a non-NULL BPM, before rows without a file name are dropped.
                Energy em = energy.Map[index];
                int lo = em.Min;
                int hi = em.Max;

                using (var conn = OpenConnection())
                using (var cmd = conn.CreateCommand())
                {
                    // The genre exclusions must stay identical to those in LoadEnergyMap for the
                    // band counts and the band playlists to agree.
                    cmd.CommandText = "SELECT * FROM library WHERE (BPM >= @lo) AND (BPM <= @hi) AND (library.genre1 != 'Christmas' COLLATE NOCASE) AND (library.genre1 != 'advert' COLLATE NOCASE) AND (library.genre1 != 'silence' COLLATE NOCASE) AND (library.genre1 != 'visual' COLLATE NOCASE) AND (library.genre1 != 'stabs' COLLATE NOCASE) AND (library.genre1 != 'sport' COLLATE NOCASE)";
                    AddParam(cmd, "@lo", lo);
                    AddParam(cmd, "@hi", hi);
                    using (var reader = cmd.ExecuteReader())
                    {
                        return ReadPlayItems(reader, false, null); // false = not scheduled
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(ChannelIndex, "Database Error LoadPlaylist " + ex, LogMode.Error, SourceThread.Player);
                return null;
            }
        }
    }
}
