// Stand-in for Azure.Messaging.WebPubSub and Azure.Messaging.WebPubSub.Client, which the registry
// here does not serve. Only the members the player calls. The service client parses the connection
// string (Endpoint=...;AccessKey=...[;Port=...]) and gives a client URI on the relay,
// <ws endpoint>/client/hubs/<hub>?userId=..&role=..; the client talks to that relay over
// ClientWebSocket with the JSON subprotocol json.webpubsub.azure.v1 (joinGroup, leaveGroup,
// sendToGroup and their acks; group and server messages), and raises the events for what arrives.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Azure.Messaging.WebPubSub
{
    public class WebPubSubServiceClient
    {
        private readonly Uri _endpoint;
        private readonly string _hub;

        /// <summary>
        /// Only Endpoint and Port are read here. The AccessKey, which the Azure SDK uses to sign
        /// client tokens, is ignored.
        /// </summary>
        public WebPubSubServiceClient(string connectionString, string hub)
        {
            var parts = (connectionString ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(p => p.Split(new[] { '=' }, 2))
                .Where(p => p.Length == 2)
                .ToDictionary(p => p[0].Trim(), p => p[1].Trim(), StringComparer.OrdinalIgnoreCase);
            if (!parts.TryGetValue("Endpoint", out var endpoint)) throw new ArgumentException("Connection string has no Endpoint", nameof(connectionString));
            var builder = new UriBuilder(endpoint);
            if (parts.TryGetValue("Port", out var port)) builder.Port = int.Parse(port);
            _endpoint = builder.Uri;
            _hub = hub ?? throw new ArgumentNullException(nameof(hub));
        }

        /// <summary>
        /// The Azure SDK returns a URI with a signed access_token that carries the user id, roles
        /// and groups as claims and expires after expiresAfter. This stub instead puts userId, role
        /// and group in the query as plain parameters, adds no token and ignores expiresAfter.
        /// </summary>
        public virtual Uri GetClientAccessUri(TimeSpan expiresAfter = default, string userId = null, IEnumerable<string> roles = null,
                                              IEnumerable<string> groups = null, CancellationToken cancellationToken = default)
        {
            var query = new List<string>();
            if (userId != null) query.Add("userId=" + Uri.EscapeDataString(userId));
            query.AddRange((roles ?? Enumerable.Empty<string>()).Select(r => "role=" + Uri.EscapeDataString(r)));
            query.AddRange((groups ?? Enumerable.Empty<string>()).Select(g => "group=" + Uri.EscapeDataString(g)));
            var builder = new UriBuilder(_endpoint)
            {
                Scheme = _endpoint.Scheme == "https" ? "wss" : "ws",
                Path = _endpoint.AbsolutePath.TrimEnd('/') + "/client/hubs/" + Uri.EscapeDataString(_hub),
                Query = string.Join("&", query)
            };
            return builder.Uri;
        }
    }
}

namespace Azure.Messaging.WebPubSub.Clients
{
    public enum WebPubSubDataType
    {
        Json,
        Text,
        Binary
    }

    public class GroupDataMessage
    {
        public GroupDataMessage(string group, string fromUserId, BinaryData data)
        {
            Group = group;
            FromUserId = fromUserId;
            Data = data;
        }

        public string Group { get; }
        public string FromUserId { get; }
        public BinaryData Data { get; }
    }

    public class ServerDataMessage
    {
        public ServerDataMessage(BinaryData data)
        {
            Data = data;
        }

        public BinaryData Data { get; }
    }

    public class WebPubSubConnectedEventArgs
    {
        public WebPubSubConnectedEventArgs(string userId, string connectionId)
        {
            UserId = userId;
            ConnectionId = connectionId;
        }

        public string UserId { get; }
        public string ConnectionId { get; }
    }

    public class WebPubSubDisconnectedEventArgs
    {
        public WebPubSubDisconnectedEventArgs(string message)
        {
            Message = message;
        }

        public string Message { get; }
    }

    public class WebPubSubGroupMessageEventArgs
    {
        public WebPubSubGroupMessageEventArgs(GroupDataMessage message)
        {
            Message = message;
        }

        public GroupDataMessage Message { get; }
    }

    public class WebPubSubServerMessageEventArgs
    {
        public WebPubSubServerMessageEventArgs(ServerDataMessage message)
        {
            Message = message;
        }

        public ServerDataMessage Message { get; }
    }

    public class WebPubSubClient
    {
        private const string Subprotocol = "json.webpubsub.azure.v1";
        private readonly Uri _uri;
        private readonly ConcurrentDictionary<ulong, TaskCompletionSource<bool>> _acks = new ConcurrentDictionary<ulong, TaskCompletionSource<bool>>();
        private readonly SemaphoreSlim _send = new SemaphoreSlim(1, 1);
        private ClientWebSocket _socket;
        private Task _receiver;
        private long _ackId;

        public WebPubSubClient(Uri clientAccessUri)
        {
            _uri = clientAccessUri;
        }

        public event Func<WebPubSubConnectedEventArgs, Task> Connected;
        public event Func<WebPubSubDisconnectedEventArgs, Task> Disconnected;
        public event Func<WebPubSubGroupMessageEventArgs, Task> GroupMessageReceived;
        public event Func<WebPubSubServerMessageEventArgs, Task> ServerMessageReceived;

        public async Task StartAsync(CancellationToken cancellationToken = default)
        {
            if (_socket != null) throw new InvalidOperationException("The client is already started.");
            var socket = new ClientWebSocket();
            // The SDK client uses the reliable JSON subprotocol by default, with sequence acks for
            // recovery. This stub uses the plain JSON one and tracks no sequence.
            socket.Options.AddSubProtocol(Subprotocol);
            await socket.ConnectAsync(_uri, cancellationToken).ConfigureAwait(false);
            _socket = socket;
            _receiver = Task.Run(() => Receive(socket));
        }

        /// <summary>
        /// In the SDK, JoinGroupAsync, LeaveGroupAsync and SendToGroupAsync return the ack result
        /// as a WebPubSubResult. In this stub they return a plain Task.
        /// </summary>
        public Task JoinGroupAsync(string group, ulong? ackId = null, CancellationToken cancellationToken = default)
        {
            return SendAsync(new JObject { ["type"] = "joinGroup", ["group"] = group }, ackId, false, cancellationToken);
        }

        public Task LeaveGroupAsync(string group, ulong? ackId = null, CancellationToken cancellationToken = default)
        {
            return SendAsync(new JObject { ["type"] = "leaveGroup", ["group"] = group }, ackId, false, cancellationToken);
        }

        public Task SendToGroupAsync(string group, BinaryData content, WebPubSubDataType dataType = WebPubSubDataType.Text, ulong? ackId = null,
                                     bool noEcho = false, bool fireAndForget = false, CancellationToken cancellationToken = default)
        {
            var message = new JObject
            {
                ["type"] = "sendToGroup",
                ["group"] = group,
                ["dataType"] = dataType.ToString().ToLowerInvariant(),
                ["data"] = dataType == WebPubSubDataType.Binary ? (JToken)Convert.ToBase64String(content.ToArray()) : content.ToString(),
                ["noEcho"] = noEcho
            };
            return SendAsync(message, ackId, fireAndForget, cancellationToken);
        }

        public async Task StopAsync()
        {
            var socket = _socket;
            if (socket == null) return;
            if (socket.State == WebSocketState.Open)
                await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "stop", CancellationToken.None).ConfigureAwait(false);
            if (_receiver != null) await Task.WhenAny(_receiver, Task.Delay(5000)).ConfigureAwait(false);
        }

        public ValueTask DisposeAsync()
        {
            _socket?.Dispose();
            _socket = null;
            return default;
        }

        private async Task SendAsync(JObject message, ulong? ackId, bool fireAndForget, CancellationToken cancellationToken)
        {
            var socket = _socket ?? throw new InvalidOperationException("The client is not started.");
            TaskCompletionSource<bool> ack = null;
            if (!fireAndForget)
            {
                var id = ackId ?? (ulong)Interlocked.Increment(ref _ackId);
                message["ackId"] = id;
                ack = _acks[id] = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            }

            var bytes = Encoding.UTF8.GetBytes(message.ToString(Newtonsoft.Json.Formatting.None));
            await _send.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                await socket.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, cancellationToken).ConfigureAwait(false);
            }
            finally
            {
                _send.Release();
            }

            if (ack != null && await Task.WhenAny(ack.Task, Task.Delay(30000, cancellationToken)).ConfigureAwait(false) != ack.Task)
                throw new TimeoutException("No acknowledgement for " + message["type"]);
            if (ack != null) await ack.Task.ConfigureAwait(false);
        }

        private async Task Receive(ClientWebSocket socket)
        {
            var reason = "closed";
            var buffer = new byte[8192];
            try
            {
                while (socket.State == WebSocketState.Open)
                {
                    var text = new StringBuilder();
                    WebSocketReceiveResult result;
                    do
                    {
                        result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None).ConfigureAwait(false);
                        if (result.MessageType == WebSocketMessageType.Close) return;
                        text.Append(Encoding.UTF8.GetString(buffer, 0, result.Count));
                    } while (!result.EndOfMessage);
                    try
                    {
                        await Dispatch(JObject.Parse(text.ToString())).ConfigureAwait(false);
                    }
                    catch (Exception)
                    {
                        // A handler's failure is the handler's: the client goes on receiving.
                    }
                }
            }
            catch (Exception e)
            {
                reason = e.Message;
            }
            finally
            {
                foreach (var ack in _acks.Values) ack.TrySetException(new WebSocketException("Connection closed"));
                _acks.Clear();
                // Once the socket closes, this stub only raises Disconnected and stays down. The
                // SDK client, by default, reconnects and rejoins its groups.
                if (Disconnected != null) await Disconnected(new WebPubSubDisconnectedEventArgs(reason)).ConfigureAwait(false);
            }
        }

        private async Task Dispatch(JObject message)
        {
            switch ((string)message["type"])
            {
                case "ack":
                    if (_acks.TryRemove((ulong)message["ackId"], out var ack))
                    {
                        if ((bool?)message["success"] == false) ack.TrySetException(new InvalidOperationException((string)message["error"]?["message"] ?? "Request failed"));
                        else ack.TrySetResult(true);
                    }
                    break;
                case "system":
                    if ((string)message["event"] == "connected" && Connected != null)
                        await Connected(new WebPubSubConnectedEventArgs((string)message["userId"], (string)message["connectionId"])).ConfigureAwait(false);
                    break;
                case "message":
                    var data = Data(message);
                    if ((string)message["from"] == "group")
                    {
                        if (GroupMessageReceived != null)
                            await GroupMessageReceived(new WebPubSubGroupMessageEventArgs(new GroupDataMessage((string)message["group"], (string)message["fromUserId"], data))).ConfigureAwait(false);
                    }
                    else if (ServerMessageReceived != null)
                    {
                        await ServerMessageReceived(new WebPubSubServerMessageEventArgs(new ServerDataMessage(data))).ConfigureAwait(false);
                    }
                    break;
            }
        }

        private static BinaryData Data(JObject message)
        {
            var data = message["data"];
            switch ((string)message["dataType"])
            {
                case "binary":
                    return BinaryData.FromBytes(Convert.FromBase64String((string)data));
                case "json":
                    return BinaryData.FromString(data.ToString(Newtonsoft.Json.Formatting.None));
                default:
                    return BinaryData.FromString((string)data ?? "");
            }
        }
    }
}
