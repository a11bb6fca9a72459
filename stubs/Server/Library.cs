// Part of the stand-in server: builds each zone group's data.db from the media under content/,
// with the tables and column types the player reads, and its data.db.md5.
using System.Security.Cryptography;
using System.Text.Json;
using Microsoft.Data.Sqlite;
using StandIn.Media;

namespace StandIn.Server;

public class ProfileSpec
{
    public string Name { get; set; } = "Music";
    public string StartTime { get; set; } = "00:00:00";
    public string Folder { get; set; } = "music";
    public string PlayOrder { get; set; } = "";
}

public class AdvertSpec
{
    public string File { get; set; }
    public bool Timed { get; set; }
    public List<string> Times { get; set; } = new();
}

public class InterruptSpec
{
    public int Direction { get; set; }
    public int InterruptType { get; set; }
    public string Command { get; set; }
    public string Args { get; set; } = "";
    public string AssetId { get; set; } = "";
    public string Interrupt { get; set; } = "";
}

public static class Library
{
    private static readonly string[] MediaExtensions = { ".mp3", ".wav", ".ogg", ".aif", ".aiff", ".mp4", ".jpg", ".png", ".xml" };

    public static T Read<T>(string root, string file, T fallback)
    {
        var path = Path.Combine(root, file);
        return File.Exists(path) ? JsonSerializer.Deserialize<T>(File.ReadAllText(path)) : fallback;
    }

    public static string Md5(string file)
    {
        using var md5 = MD5.Create();
        using var stream = File.OpenRead(file);
        return Convert.ToHexString(md5.ComputeHash(stream)).ToLowerInvariant();
    }

    /// <summary>
    /// Writes groups/&lt;groupId&gt;/data.db and data.db.md5 under root.
    /// </summary>
    public static void Build(string root, int groupId)
    {
        var folder = Path.Combine(root, "groups", groupId.ToString());
        Directory.CreateDirectory(folder);
        var database = Path.Combine(folder, "data.db");
        var building = database + ".new";
        File.Delete(building);

        using (var connection = new SqliteConnection("Data Source=" + building + ";Pooling=False"))
        {
            connection.Open();
            Execute(connection, @"
CREATE TABLE LIBRARY (TRACK_ID INT, TITLE TEXT, ARTIST TEXT, GENRE1 TEXT, GENRE1_ID INT, ERA TEXT, DURATION INT, DURATIONMS INT,
  REFERENCE TEXT, ARTIST_ID INT, BPM INT, FILENAME TEXT, PATH TEXT, HASAUDIO BIT, HASVIDEO BIT, FILELENGTH INT, MEDIATYPE_ID INT,
  LOGPLAY BIT, HASARTWORK BIT, FILEHASH TEXT);
CREATE TABLE PROFILE (PROFILE_ID INT, NAME TEXT, PROFILETYPE_ID INT, SHUFFLE BIT, STARTDATE DATETIME, STARTTIME DATETIME,
  VALIDMONDAY BIT, VALIDTUESDAY BIT, VALIDWEDNESDAY BIT, VALIDTHURSDAY BIT, VALIDFRIDAY BIT, VALIDSATURDAY BIT, VALIDSUNDAY BIT,
  BPMSTEP INT, PLAYORDER TEXT);
CREATE TABLE PLAYLIST (PROFILE_ID INT, TRACK_ID INT, PROFILETYPE_ID INT, PLAYORDER_ID INT);
CREATE TABLE ADVERT_SCHEDULE (SCHEDULE_ID INT, FILENAME TEXT, VALIDFROM TEXT, VALIDTO TEXT, SCHEDULETYPEID INT, TIMED INT, PLAYTIME INT,
  ORDERINDEX INT, VALIDMONDAY BIT, VALIDTUESDAY BIT, VALIDWEDNESDAY BIT, VALIDTHURSDAY BIT, VALIDFRIDAY BIT, VALIDSATURDAY BIT, VALIDSUNDAY BIT);
CREATE TABLE MEDIATYPE (MEDIATYPE_ID INT, NAME TEXT);
CREATE TABLE INTERRUPTS (DIRECTION INT, INTERRUPT_TYPE INT, COMMAND_ID TEXT, ARGS TEXT, ASSET_ID TEXT, INTERRUPT TEXT);
CREATE TABLE daily_playlist (playlistid INT, playlistdate TEXT);
CREATE TABLE daily_playlist_item (playlistid INT, playitem TEXT, playtime INT);
INSERT INTO MEDIATYPE VALUES (1, 'Music'), (2, 'Advert'), (3, 'Video'), (5, 'Image');");

            var content = Path.Combine(root, "content");
            var files = Directory.Exists(content)
                ? Directory.GetFiles(content, "*", SearchOption.AllDirectories)
                    .Where(f => MediaExtensions.Contains(Path.GetExtension(f).ToLowerInvariant()))
                    .OrderBy(f => f, StringComparer.Ordinal).ToList()
                : new List<string>();

            var trackIds = new Dictionary<string, int>();
            foreach (var file in files)
            {
                var relative = Path.GetRelativePath(content, file).Replace('\\', '/');
                var folderName = Path.GetDirectoryName(relative)?.Replace('\\', '/') ?? "";
                var trackId = trackIds.Count + 1;
                trackIds[relative] = trackId;
                AddTrack(connection, trackId, file, folderName);
            }

            var profileId = 0;
            foreach (var profile in Read(root, "profiles.json", new List<ProfileSpec> { new ProfileSpec() }))
            {
                profileId++;
                Execute(connection, "INSERT INTO PROFILE VALUES ($id, $name, 1, 1, '2000-01-01 00:00:00', $start, 1, 1, 1, 1, 1, 1, 1, 0, $order)",
                    ("$id", profileId), ("$name", profile.Name), ("$start", "2000-01-01 " + profile.StartTime), ("$order", profile.PlayOrder));
                // Every track of the folder is in play order list 1.
                foreach (var track in trackIds.Where(t => t.Key.StartsWith(profile.Folder + "/", StringComparison.Ordinal)))
                    Execute(connection, "INSERT INTO PLAYLIST VALUES ($profile, $track, 1, 1)", ("$profile", profileId), ("$track", track.Value));
            }

            // The files of the other folders but scenes make one primary visual playlist, in path order.
            var visuals = trackIds.Keys.Where(k => !k.StartsWith("music/", StringComparison.Ordinal) && !k.StartsWith("adverts/", StringComparison.Ordinal) && !k.EndsWith(".xml", StringComparison.Ordinal)).ToList();
            if (visuals.Count > 0)
            {
                profileId++;
                Execute(connection, "INSERT INTO PROFILE VALUES ($id, 'Visuals', 6, 0, '2000-01-01 00:00:00', '2000-01-01 00:00:00', 1, 1, 1, 1, 1, 1, 1, 0, '')", ("$id", profileId));
                for (var i = 0; i < visuals.Count; i++)
                    Execute(connection, @"INSERT INTO ADVERT_SCHEDULE VALUES ($id, $file, '2000-01-01 00:00:00', '2099-12-31 00:00:00', 3, 0, 0, $order, 1, 1, 1, 1, 1, 1, 1)",
                        ("$id", profileId), ("$file", Path.GetFileName(visuals[i])), ("$order", i));
            }

            var adverts = Read(root, "adverts.json", trackIds.Keys.Where(k => k.StartsWith("adverts/", StringComparison.Ordinal))
                .Select(k => new AdvertSpec { File = k, Times = Enumerable.Range(0, 96).Select(i => TimeSpan.FromMinutes(15 * i).ToString(@"hh\:mm\:ss")).ToList() })
                .ToList());
            var scheduleId = 0;
            foreach (var advert in adverts)
            {
                foreach (var time in advert.Times)
                {
                    Execute(connection, @"INSERT INTO ADVERT_SCHEDULE VALUES ($id, $file, '2000-01-01 00:00:00', '2099-12-31 00:00:00', 1, $timed, $time,
                                          $id, 1, 1, 1, 1, 1, 1, 1)",
                        ("$id", ++scheduleId), ("$file", Path.GetFileName(advert.File)), ("$timed", advert.Timed ? 1 : 0),
                        ("$time", (int)TimeSpan.Parse(time).TotalSeconds));
                }
            }

            foreach (var interrupt in Read(root, "interrupts.json", new List<InterruptSpec>()))
            {
                Execute(connection, "INSERT INTO INTERRUPTS VALUES ($direction, $type, $command, $args, $asset, $interrupt)",
                    ("$direction", interrupt.Direction), ("$type", interrupt.InterruptType), ("$command", interrupt.Command),
                    ("$args", interrupt.Args), ("$asset", interrupt.AssetId), ("$interrupt", interrupt.Interrupt));
            }
        }

        File.Move(building, database, true);
        File.WriteAllText(database + ".md5", Md5(database) + "\tdata.db\n");
    }

    private static void AddTrack(SqliteConnection connection, int trackId, string file, string folder)
    {
        var extension = Path.GetExtension(file).ToLowerInvariant();
        var mediaType = folder == "adverts" ? 2 : extension == ".mp4" ? 3 : extension == ".xml" ? 4 : extension is ".jpg" or ".png" ? 5 : 1;
        var duration = TimeSpan.FromSeconds(10);
        if (mediaType <= 2)
        {
            var audio = AudioFile.Open(file);
            duration = audio.Duration;
        }

        var name = Path.GetFileNameWithoutExtension(file);
        var split = name.IndexOf(" - ", StringComparison.Ordinal);
        // Scene files are the zone's skins.
        var artist = mediaType == 2 ? "ADVERT" : mediaType == 4 ? "SKIN" : split > 0 ? name[..split] : "Unknown Artist";
        var title = split > 0 ? name[(split + 3)..] : name;
        // The player leaves the styles Advert and Visual out of the music it picks by tempo.
        var style = mediaType == 2 ? "Advert" : mediaType >= 3 ? "Visual" : "Pop";

        // REFERENCE is the file name without its extension: the player keeps ratings under that
        // name and the jukebox sends it as a number, so jukebox media are named by number.
        Execute(connection, @"INSERT INTO LIBRARY VALUES ($id, $title, $artist, $style, 1, '2000', $duration, $durationMs, $reference, $artistId, 120,
                              $file, $path, $audio, $video, $length, $mediaType, 0, 0, $hash)",
            ("$id", trackId), ("$title", title), ("$artist", artist), ("$style", style), ("$duration", (int)Math.Round(duration.TotalSeconds)),
            ("$durationMs", (int)duration.TotalMilliseconds), ("$reference", name), ("$artistId", artist.Aggregate(17, (h, c) => (h * 31 + c) % 100000)),
            ("$file", Path.GetFileName(file)), ("$path", folder), ("$audio", mediaType <= 3 ? 1 : 0), ("$video", mediaType is 3 or 5 ? 1 : 0),
            ("$length", new FileInfo(file).Length), ("$mediaType", mediaType), ("$hash", Md5(file)));
    }

    private static void Execute(SqliteConnection connection, string sql, params (string Name, object Value)[] parameters)
    {
        using var command = connection.CreateCommand();
        command.CommandText = sql;
        foreach (var (name, value) in parameters) command.Parameters.AddWithValue(name, value);
        command.ExecuteNonQuery();
    }
}
