// Stand-in for the remote player and content server that the player talks to (the player API
// under /v7/player/, the Discover API under /v7/discover/, and the download host under /files/).
// It binds to 127.0.0.1 on the port it is given and serves what the folder it is given holds:
//
//   zones.json          the zones ([{ZoneId, ZoneName, ChannelGroupId, HasAudio, HasVideo, ...}]); one audio zone by default
//   content/<folder>/*  the media: music/ (music), adverts/ (adverts), other folders as the primary visual playlist,
//                       scene files (.xml) as the skins (ARTIST SKIN), e.g. Channel1PresetScene1.xml
//   profiles.json       music profiles [{Name, StartTime, Folder, PlayOrder}]; one profile of music/ for every day by default
//   adverts.json        [{File, Timed, Times: ["HH:mm:ss"]}]; every file in adverts/ every 15 minutes by default
//   interrupts.json     rows of the INTERRUPTS table
//   settings.json, tickers.json, telemetry.json, rules.json   the answers of those calls ([] or {} by default)
//   rss/<name>          RSS feeds, at /rss/<name>
//   waved/<zone>.json   the live readings of the Waved zones ({"mood":{"index":n},"vibe":{"level":n}}), at /waved/
//
// At start it writes groups/<ChannelGroupId>/data.db and data.db.md5 under the folder. Check-in
// messages, play logs and distribution statuses are kept and shown under /admin/; POST
// /admin/commands queues commands for the next status check-in, POST /admin/trackrequests/<zone>
// queues jukebox requests for the Discover calls. It also holds the Web PubSub relay
// of the internet remote (Relay.cs; admin calls under /admin/pubsub/). Licensing always refuses:
// the install-code search and the licence status answer 403. Anything else answers 404. Every
// request is logged.
//
//   dotnet DownloadPlayer.StandInServer.dll --port 5000 --root <folder>
using System.Collections.Concurrent;
using System.Text.Json;
using System.Text.Json.Nodes;
using StandIn.Server;

var port = 5000;
var root = Directory.GetCurrentDirectory();
for (var i = 0; i + 1 < args.Length; i++)
{
    if (args[i] == "--port") port = int.Parse(args[i + 1]);
    if (args[i] == "--root") root = Path.GetFullPath(args[i + 1]);
}

var json = new JsonSerializerOptions { PropertyNamingPolicy = null, WriteIndented = false };
var zones = Library.Read(root, "zones.json", new List<JsonObject>
{
    new() { ["ZoneId"] = 101, ["ZoneName"] = "Zone 1", ["ChannelGroupId"] = 1, ["HasAudio"] = true, ["HasVideo"] = false }
});
var lastUpdated = DateTime.UtcNow;
void BuildGroups()
{
    foreach (var group in zones.Select(z => (int)z["ChannelGroupId"]).Distinct()) Library.Build(root, group);
    lastUpdated = DateTime.UtcNow;
}
BuildGroups();

var commands = new ConcurrentQueue<JsonNode>();
var messages = new ConcurrentQueue<JsonNode>();
var playLogs = new ConcurrentQueue<JsonNode>();
var distribution = new ConcurrentQueue<JsonNode>();
var requests = new ConcurrentQueue<string>();

var builder = WebApplication.CreateBuilder();
builder.Logging.ClearProviders();
builder.WebHost.UseUrls("http://127.0.0.1:" + port);
var app = builder.Build();
app.UseWebSockets();
var relay = new Relay();

app.Use(async (context, next) =>
{
    var line = $"{DateTime.Now:HH:mm:ss.fff} {context.Request.Method} {context.Request.Path}{context.Request.QueryString}";
    await next();
    line += " -> " + context.Response.StatusCode;
    requests.Enqueue(line);
    Console.WriteLine(line);
});

IResult Json(object value) => Results.Text(JsonSerializer.Serialize(value, json), "application/json");
IResult FromFile(string file, string fallback) => Results.Text(File.Exists(Path.Combine(root, file)) ? File.ReadAllText(Path.Combine(root, file)) : fallback, "application/json");
async Task<JsonNode> Body(HttpRequest request) => await JsonNode.ParseAsync(request.Body);

JsonObject Zone(JsonObject zone, int index)
{
    var answer = new JsonObject
    {
        ["LastUpdated"] = lastUpdated, ["ZoneImageLocation"] = "", ["ZoneName"] = "", ["ChannelGroupId"] = 1, ["ZoneNo"] = index,
        ["InteractiveUrl"] = "", ["HasAudio"] = true, ["HasVideo"] = false, ["LastDistributionProjectId"] = 1, ["CompletedDistributionProjectId"] = 0, ["ZoneId"] = 100 + index
    };
    foreach (var (key, value) in zone) answer[key] = value?.DeepClone();
    return answer;
}

// Licensing: always refused.
app.MapGet("/v7/player/", () => Results.StatusCode(403));
app.MapGet("/v7/player/{licence}/licencestatus/", () => Results.StatusCode(403));

app.MapGet("/v7/player/{licence}/zone/", () => Json(zones.Select((z, i) => Zone(z, i + 1))));
app.MapGet("/v7/player/{licence}/zone/{number:int}/", (int number) =>
    number >= 1 && number <= zones.Count ? Json(Zone(zones[number - 1], number)) : Results.NotFound());
app.MapGet("/v7/player/{licence}/setting/", () => FromFile("settings.json", "[]"));
// The internet remote's connection: the relay below, for any hub.
app.MapGet("/v7/player/{licence}/remote/connection/setting/", () =>
{
    var connection = "Endpoint=http://127.0.0.1:" + port + ";AccessKey=stand-in;Version=1.0;";
    return Json(new { HubName = "player", PrimaryConnection = connection, SecondaryConnection = connection });
});
app.Map("/client/hubs/{hub}", async (HttpContext context) =>
{
    if (!context.WebSockets.IsWebSocketRequest) return Results.BadRequest();
    await relay.Accept(context);
    return Results.Empty;
});

// The queued commands go to a status check-in (it carries PlatformVersion, 100); the other posts
// here are replies (settings, command results) whose answer the player doesn't read.
app.MapPost("/v7/player/{licence}/message/", async (HttpRequest request) =>
{
    var body = await Body(request);
    messages.Enqueue(body);
    var pending = new JsonArray();
    if (body is JsonArray list && list.Any(m => m?["Code"]?.ToString() == "100"))
        while (commands.TryDequeue(out var command)) pending.Add(command);
    return Json(pending);
});
app.MapPost("/v7/player/{licence}/playlog/", async (HttpRequest request) =>
{
    playLogs.Enqueue(await Body(request));
    return Json(true);
});
app.MapPut("/v7/player/{licence}/distributionproject/{id:long}/", async (HttpRequest request) =>
{
    distribution.Enqueue(await Body(request));
    return Json(true);
});
app.MapGet("/v7/player/{licence}/zone/{zoneId:int}/ticker/", () => FromFile("tickers.json", "[]"));
app.MapGet("/v7/player/{licence}/zone/{zoneId:int}/telemetry/", () => FromFile("telemetry.json", "{}"));
app.MapGet("/v7/player/{licence}/zone/{zoneId:int}/advert/content-trigger/", () => FromFile("rules.json", "{}"));
app.MapGet("/v7/player/{licence}/zone/{zoneId:int}/playlist/track/", () => FromFile("playlists.json", "[]"));
app.MapPost("/v7/player/{licence}/zone/{zoneId:int}/playlist/track/", async (HttpRequest request) =>
{
    var playlists = await Body(request);
    return Json(playlists?.AsArray().Count ?? 0);
});

// Discover (jukebox): a snapshot is kept and answered with the requests queued for the zone.
var snapshots = new ConcurrentQueue<JsonNode>();
var trackRequests = new ConcurrentDictionary<int, ConcurrentQueue<JsonNode>>();
JsonArray Requests(int zoneId)
{
    var pending = new JsonArray();
    if (trackRequests.TryGetValue(zoneId, out var queue)) while (queue.TryDequeue(out var request)) pending.Add(request);
    return pending;
}
app.MapPost("/v7/discover/zone/{zoneId:int}/playlistsnapshot/", async (int zoneId, HttpRequest request) =>
{
    snapshots.Enqueue(await Body(request));
    return Json(new JsonObject
    {
        ["ZoneSnapshotPollInterval"] = 10, ["ErrorCodeId"] = 0, ["MaxNumberOfNextTracks"] = 5, ["MaxNumberOfPreviousTracks"] = 1, ["RequestedTracks"] = Requests(zoneId)
    });
});
app.MapGet("/v7/discover/zone/{zoneId:int}/track/request/", (int zoneId) => Json(Requests(zoneId)));

// Waved: a token for any client id, secret and venue code, then the zones and live readings of
// the folder waved/ for that token.
var wavedTokens = new ConcurrentDictionary<string, string>();
bool WavedToken(HttpRequest request) => wavedTokens.ContainsKey(request.Headers.Authorization.ToString().Replace("Bearer ", ""));
string[] WavedZones() => Directory.Exists(Path.Combine(root, "waved")) ? Directory.GetFiles(Path.Combine(root, "waved"), "*.json").Select(Path.GetFileNameWithoutExtension).Order().ToArray()! : [];
app.MapPost("/waved/auth/token", async (HttpRequest request) =>
{
    var venue = (string?)(await Body(request))?["venue_connection_code"];
    if (string.IsNullOrEmpty(request.Headers["client_id"]) || string.IsNullOrEmpty(request.Headers["client_secret"]) || string.IsNullOrEmpty(venue)) return Results.StatusCode(401);
    var token = Guid.NewGuid().ToString("N");
    wavedTokens[token] = venue;
    return Json(new JsonObject { ["token"] = token, ["token_type"] = "Bearer", ["active"] = true, ["venue"] = new JsonObject { ["venue_name"] = venue } });
});
app.MapGet("/waved/data/zones", (HttpRequest request) =>
{
    if (!WavedToken(request)) return Results.StatusCode(401);
    var zones = WavedZones();
    return Json(new JsonObject
    {
        ["number_of_zones"] = zones.Length, ["automated_zones"] = 0,
        ["zones"] = new JsonArray(zones.Select(z => (JsonNode)new JsonObject { ["zone_id"] = z, ["name"] = z }).ToArray())
    });
});
app.MapGet("/waved/data/zones/{zoneId}/live", (string zoneId, HttpRequest request) =>
    !WavedToken(request) ? Results.StatusCode(401) : WavedZones().Contains(zoneId) ? FromFile(Path.Combine("waved", zoneId + ".json"), "{}") : Results.NotFound());

app.MapGet("/files/{**path}", (string path) =>
{
    var file = Path.GetFullPath(Path.Combine(root, path));
    if (!file.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.Ordinal) || !File.Exists(file)) return Results.NotFound();
    return Results.File(file, "application/octet-stream");
});
app.MapGet("/rss/{name}", (string name) =>
{
    var file = Path.Combine(root, "rss", Path.GetFileName(name));
    return File.Exists(file) ? Results.File(file, "application/rss+xml") : Results.NotFound();
});

// Queues the posted item, or each item of a posted array.
async Task<IResult> EnqueueBody(ConcurrentQueue<JsonNode> queue, HttpRequest request)
{
    var body = await Body(request);
    foreach (var item in body is JsonArray list ? list.ToList() : new List<JsonNode> { body }) queue.Enqueue(item?.DeepClone());
    return Results.Ok();
}
app.MapPost("/admin/commands", (HttpRequest request) => EnqueueBody(commands, request));
app.MapPost("/admin/trackrequests/{zoneId:int}", (int zoneId, HttpRequest request) =>
    EnqueueBody(trackRequests.GetOrAdd(zoneId, _ => new ConcurrentQueue<JsonNode>()), request));
app.MapGet("/admin/snapshots", () => Json(snapshots));
app.MapPost("/admin/rebuild", () =>
{
    BuildGroups();
    return Results.Ok();
});
app.MapGet("/admin/messages", () => Json(messages));
app.MapGet("/admin/playlogs", () => Json(playLogs));
app.MapGet("/admin/distribution", () => Json(distribution));
app.MapGet("/admin/requests", () => Json(requests));
app.MapPost("/admin/pubsub/groups/{group}", async (string group, HttpRequest request) =>
{
    await relay.ToGroup(group, "remote", "text", JsonValue.Create(await new StreamReader(request.Body).ReadToEndAsync()));
    return Results.Ok();
});
app.MapPost("/admin/pubsub/users/{user}", async (string user, HttpRequest request) =>
{
    await relay.ToUser(user, await new StreamReader(request.Body).ReadToEndAsync());
    return Results.Ok();
});
app.MapGet("/admin/pubsub/sent", () => Json(relay.Sent));
app.MapGet("/admin/pubsub/connections", () => Json(relay.Connections));
app.MapPost("/admin/pubsub/close", () =>
{
    relay.CloseAll();
    return Results.Ok();
});

app.MapFallback(() => Results.NotFound());

app.Start();
Console.WriteLine($"Stand-in server on http://127.0.0.1:{port}/ serving {root}");
app.WaitForShutdown();
