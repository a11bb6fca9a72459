// Part of the stand-in server: the Web PubSub relay behind the player's internet remote. Clients
// connect to /client/hubs/<hub>?userId=<id> with the JSON subprotocol json.webpubsub.azure.v1,
// join and leave groups and send to groups (each acknowledged); a group message reaches the other
// members of the group. The admin calls send to a group or to a user as the server would, and list
// what the clients sent.
using System.Collections.Concurrent;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;

namespace StandIn.Server;

public class Relay
{
    public const string Subprotocol = "json.webpubsub.azure.v1";

    private sealed class Client
    {
        public string UserId;
        public WebSocket Socket;
        public readonly ConcurrentDictionary<string, bool> Groups = new();
        public readonly SemaphoreSlim Sending = new(1, 1);
    }

    private readonly ConcurrentDictionary<string, Client> _clients = new();

    public ConcurrentQueue<JsonNode> Sent { get; } = new();

    public async Task Accept(HttpContext context)
    {
        // The user id is taken straight from the query string and no access token is checked,
        // unlike Azure Web PubSub, which takes it from the signed token the client connects with.
        var client = new Client { UserId = context.Request.Query["userId"], Socket = await context.WebSockets.AcceptWebSocketAsync(Subprotocol) };
        var connectionId = Guid.NewGuid().ToString("N");
        _clients[connectionId] = client;
        try
        {
            await Send(client, new JsonObject { ["type"] = "system", ["event"] = "connected", ["userId"] = client.UserId, ["connectionId"] = connectionId });
            var buffer = new byte[65536];
            while (client.Socket.State == WebSocketState.Open)
            {
                var text = new StringBuilder();
                WebSocketReceiveResult result;
                do
                {
                    result = await client.Socket.ReceiveAsync(buffer, CancellationToken.None);
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        await client.Socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "closed", CancellationToken.None);
                        return;
                    }
                    text.Append(Encoding.UTF8.GetString(buffer, 0, result.Count));
                } while (!result.EndOfMessage);
                await Handle(client, JsonNode.Parse(text.ToString()).AsObject());
            }
        }
        catch (Exception e) when (e is WebSocketException or OperationCanceledException)
        {
            // The client went away, or the relay closed it.
        }
        finally
        {
            _clients.TryRemove(connectionId, out _);
        }
    }

    private async Task Handle(Client client, JsonObject message)
    {
        var group = (string)message["group"];
        switch ((string)message["type"])
        {
            case "joinGroup":
                client.Groups[group] = true;
                break;
            case "leaveGroup":
                client.Groups.TryRemove(group, out _);
                break;
            case "sendToGroup":
                Sent.Enqueue(message.DeepClone());
                var noEcho = (bool?)message["noEcho"] == true;
                await ToGroup(group, client.UserId, (string)message["dataType"], message["data"]?.DeepClone(), noEcho ? client : null);
                break;
        }
        // Every request is acknowledged with success true here, whereas Azure Web PubSub answers
        // success false with an error when the connection lacks the role to join or send to that
        // group.
        if (message["ackId"] != null) await Send(client, new JsonObject { ["type"] = "ack", ["ackId"] = message["ackId"].DeepClone(), ["success"] = true });
    }

    public async Task ToGroup(string group, string fromUserId, string dataType, JsonNode data, object except = null)
    {
        foreach (var member in _clients.Values.Where(c => c.Groups.ContainsKey(group) && c != except))
        {
            await Send(member, new JsonObject
            {
                ["type"] = "message", ["from"] = "group", ["fromUserId"] = fromUserId, ["group"] = group, ["dataType"] = dataType ?? "text", ["data"] = data?.DeepClone()
            });
        }
    }

    public async Task ToUser(string userId, string data)
    {
        foreach (var client in _clients.Values.Where(c => c.UserId == userId))
            await Send(client, new JsonObject { ["type"] = "message", ["from"] = "server", ["dataType"] = "text", ["data"] = data });
    }

    /// <summary>
    /// Closes every connection, as a relay that goes away.
    /// </summary>
    public void CloseAll()
    {
        foreach (var client in _clients.Values) client.Socket.Abort();
    }

    public int Connections => _clients.Count;

    private static async Task Send(Client client, JsonObject message)
    {
        var bytes = Encoding.UTF8.GetBytes(message.ToJsonString());
        await client.Sending.WaitAsync();
        try
        {
            await client.Socket.SendAsync(bytes, WebSocketMessageType.Text, true, CancellationToken.None);
        }
        finally
        {
            client.Sending.Release();
        }
    }
}
