/*
 * Keeps a player linked to an Azure Web PubSub hub so it can be driven remotely. Start runs a
 * worker thread that checks the stored configuration every 10 seconds, reconnects when needed and
 * tears the client down at shutdown. Each connect issues a client access URI for the machine key
 * and joins one group per channel index, named from the licence key, machine key and index.
 * Requests arriving as group or server messages become player commands parsed by
 * PlayerEventHandler; group requests get the serialized result sent back, and player status events
 * are pushed to the matching channel group while connected. The worker only connects once Init has
 * stored a configuration.
 */
using Azure;
using Azure.Messaging;
using Azure.Messaging.WebPubSub;
using Azure.Messaging.WebPubSub.Clients;
using Torrino.Shared.Configuration;
using Torrino.Shared.Logging;
using Torrino.Shared.Player.App;
using Torrino.Shared.Web;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Torrino.Shared.Player.Remote.Internet
{
    public class WebSocketService : IWebSockets
    {
        /// <summary>
        /// Re-trying every 10 seconds, approx 15 minute retry
        /// </summary>
        private const int ConnectionFailureLimit = 100;


        #region Properties

        /// <summary>
        /// Latest configuration handed in by Init or Update; the worker compares it with the cached
        /// fields below on each pass.
        /// </summary>
        private GeneralConfiguration GeneralConfiguration { get; set; }

        /// <summary>
        /// Groups are joined and left for indexes 1 to TotalChannels - 1, so with 4 channels the
        /// indexes are 1, 2 and 3 and index 0 gets no group.
        /// </summary>
        private int TotalChannels { get; set; }

        /// <summary>
        /// Set true by Connect and Client_Connected, false by Disconnect, a failed Connect and
        /// Client_Disconnected; the worker connects whenever it is false and no connect is running.
        /// </summary>
        public bool IsConnected { get; set; } = false;

        public int ConnectionFailures { get; set; } = 0;

        public bool IsConnecting { get; set; } = false;
        #endregion Properties

        #region Private Fields

        /// <summary>
        /// Cached copies written by UpdateSettings; HasConnectionChanged compares the hub and both
        /// strings with the stored configuration.
        /// </summary>
        private string _primaryConnection = "";

        private string _secondaryConnection = "";

        private string _currentConnection = "";

        /// <summary>
        /// Roles granted in the access URI token, letting the client join and leave groups and send
        /// to them.
        /// </summary>
        private readonly string[] _roles = { "webpubsub.joinLeaveGroup", "webpubsub.sendToGroup" };

        private string _hub = "";

        /// <summary>
        /// Machine key, used as the user id in the access URI and as the middle part of every group
        /// name; messages carrying it as sender are this client's own.
        /// </summary>
        private string _playerId = "";

        private string _licenseKey = "";

        /// <summary>
        /// Built from the connection string and hub only to issue the client access URI.
        /// </summary>
        private WebPubSubServiceClient _webPubSubServiceClient = null;

        /// <summary>
        /// Live connection; null before the first connect and after each Disconnect.
        /// </summary>
        private WebPubSubClient _webPubSubClient = null;
        private Thread _thread;

        #endregion Private Fields

        /// <summary>
        /// Stores the configuration, caches its connection values and resets the failure count;
        /// errors are logged, not thrown.
        /// </summary>
        public void Init(GeneralConfiguration generalConfiguration, int totalChannels)
        {
            try
            {
                GeneralConfiguration = generalConfiguration;
                UpdateSettings(generalConfiguration);
                TotalChannels = totalChannels;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine("Init " + ex.ToString(), LogMode.Error, SourceThread.WebSocketService);
            }
        }

        public void Start()
        {
            try
            {
                // Stop the thread if it is already running
                _thread?.Abort();

                // Start the web socket thread
                _thread = new Thread(WebSocketThread) { Name = "WebSocketWorker" };
                _thread.Start();
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine("Start " + ex.ToString(), LogMode.Error, SourceThread.WebSocketService);
            }
        }

        /// <summary>
        /// Only swaps the reference; the worker's next pass recopies the cached values, and only a
        /// hub or connection string change triggers a reconnect, so a new machine or licence key
        /// alone is not taken up.
        /// </summary>
        public void Update(GeneralConfiguration generalConfiguration)
        {
            try
            {
                if (generalConfiguration == null) return;
                GeneralConfiguration = generalConfiguration;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine("Update " + ex.ToString(), LogMode.Error, SourceThread.WebSocketService);
            }
        }

        /// <summary>
        /// Resetting ConnectionFailures here is what lets a worker that hit the limit try again
        /// after a settings change.
        /// </summary>
        private void UpdateSettings(GeneralConfiguration generalConfiguration)
        {
            try
            {
                if (generalConfiguration == null) return;

                _primaryConnection = generalConfiguration.WebSocketPrimary;
                _secondaryConnection = generalConfiguration.WebSocketSecondary;
                _currentConnection = generalConfiguration.WebSocketSecondary;
                _hub = generalConfiguration.WebSocketHub;
                _playerId = generalConfiguration.MachineKey;
                _licenseKey = generalConfiguration.LicenceKey;
                ConnectionFailures = 0;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine("UpdateSettings " + ex.ToString(), LogMode.Error, SourceThread.WebSocketService);
            }
        }

        /// <summary>
        /// Starts from a clean state by tearing down any previous client, then connects with the
        /// primary connection string.
        /// </summary>
        private async Task Connect()
        {
            try
            {
                IsConnecting = true;
                LogWriter.WriteLine("Connecting", LogMode.Verbose, SourceThread.WebSocketService);

                await Disconnect();

                _currentConnection = _primaryConnection;

                _webPubSubServiceClient = new WebPubSubServiceClient(_currentConnection, _hub);

                // The URI carries a token for the machine key with both roles, valid for 24 hours
                // and issued anew on each Connect.
                Uri url = _webPubSubServiceClient.GetClientAccessUri(groups: null, roles: _roles, userId: _playerId, expiresAfter: TimeSpan.FromHours(24));
                _webPubSubClient = new WebPubSubClient(url);

                // Removing before adding keeps one subscription per handler; this matters most for
                // PlayerEventHandler.StatusEvent, which is reached through the type and outlives
                // each client.
                _webPubSubClient.Connected -= Client_Connected;
                _webPubSubClient.Connected += Client_Connected;

                _webPubSubClient.Disconnected -= Client_Disconnected;
                _webPubSubClient.Disconnected += Client_Disconnected;

                _webPubSubClient.GroupMessageReceived -= Client_GroupMessageReceived;
                _webPubSubClient.GroupMessageReceived += Client_GroupMessageReceived;

                _webPubSubClient.ServerMessageReceived -= Client_ServerMessageReceived;
                _webPubSubClient.ServerMessageReceived += Client_ServerMessageReceived;

                PlayerEventHandler.StatusEvent -= PlayerEventHandler_StatusEvent;
                PlayerEventHandler.StatusEvent += PlayerEventHandler_StatusEvent;

                await _webPubSubClient.StartAsync();

                // A failure on any join lands in the catch, counting a failure and leaving
                // IsConnected false although the client has started.
                for (int i = 1; i < TotalChannels; i++)
                {
                    await _webPubSubClient.JoinGroupAsync(FormatGroupId(_licenseKey, _playerId, i));
                }

                IsConnected = true;

                LogWriter.WriteLine("Connected", LogMode.Verbose, SourceThread.WebSocketService);
            }
            catch (Exception ex)
            {
                ConnectionFailures++;
                LogWriter.WriteLine("Connect " + ex.ToString(), LogMode.Error, SourceThread.WebSocketService);
                IsConnected = false;
            }
            finally
            {
                IsConnecting = false;
            }
        }

        /// <summary>
        /// Each teardown step has its own try so a failing step still lets the later ones run; the
        /// client is nulled and IsConnected cleared even when steps fail or no client exists.
        /// </summary>
        private async Task Disconnect()
        {
            try
            {
                if (_webPubSubClient == null) return;

                try
                {
                    LogWriter.WriteLine("Disconnecting", LogMode.Verbose, SourceThread.WebSocketService);

                    // Handlers are unlinked first, so Client_Disconnected does not run during
                    // StopAsync and status events stop sending through the client being torn down.
                    PlayerEventHandler.StatusEvent -= PlayerEventHandler_StatusEvent;
                    _webPubSubClient.GroupMessageReceived -= Client_GroupMessageReceived;
                    _webPubSubClient.ServerMessageReceived -= Client_ServerMessageReceived;
                    _webPubSubClient.Connected -= Client_Connected;
                    _webPubSubClient.Disconnected-= Client_Disconnected;
                }
                catch (Exception ex)
                {
                    LogWriter.WriteLine("Disconnect Unlinking Events " + ex.ToString(), LogMode.Error, SourceThread.WebSocketService);

               }

                try
                {

                    // Same index range as the joins in Connect.
                    for (int i = 1; i < TotalChannels; i++)
                    {
                        await _webPubSubClient.LeaveGroupAsync(FormatGroupId(_licenseKey, _playerId, i));
                    }

                }
                catch (Exception ex)
                {
                    LogWriter.WriteLine("Disconnect Leaving Groups " + ex.ToString(), LogMode.Error, SourceThread.WebSocketService);

                }

                try

                {

                    await _webPubSubClient.StopAsync();

                }
                catch (Exception ex)
                {
                    LogWriter.WriteLine("Disconnect StopAsync " + ex.ToString(), LogMode.Error, SourceThread.WebSocketService);

                }

                try

                {
                    await _webPubSubClient.DisposeAsync();

                }
                catch (Exception ex)
                {
                    LogWriter.WriteLine("Disconnect DisposeAsync " + ex.ToString(), LogMode.Error, SourceThread.WebSocketService);

                }
                finally
                {
                    _webPubSubClient = null;

                }


            }
            catch (Exception ex)
            {
                LogWriter.WriteLine("Disconnect " + ex.ToString(), LogMode.Error, SourceThread.WebSocketService);
            }
            finally
            {
                IsConnected = false;
            }
        }

        /// <summary>
        /// Loops until the shutdown flag is set; a normal pass ends with a 10 second sleep, while
        /// both continue branches skip it and recheck after 5 seconds.
        /// </summary>
        private void WebSocketThread()
        {
            Thread.Sleep(3000);

            while (!DownloadPlayer.ModeShutdownApp)
            {
                try
                {
                    // A settings change drops the current client first, so the connect check below
                    // builds a new one from the updated values in the same pass. It comes first so
                    // that settings arriving after the start are taken up.
                    if (HasConnectionChanged())
                    {
                        Disconnect().Wait();
                    }

                    // Nothing is tried until the hub and both connection strings are non-empty.
                    if (!IsConnectionValid())
                    {
                        Thread.Sleep(5000);
                        continue;
                    }

                    // Past the limit the worker idles until UpdateSettings resets the count.
                    if (ConnectionFailures >= ConnectionFailureLimit)
                    {
                        Thread.Sleep(5000);
                        continue;
                    }

                    if (!IsConnected && !IsConnecting)
                    {
                        // Blocks the worker until Connect finishes, so passes never overlap.
                        Connect().Wait();
                    }
                }
                catch (Exception ex)
                {
                    LogWriter.WriteLine("WebSocketThread " + ex.ToString(), LogMode.Error, SourceThread.WebSocketService);
                }

                Thread.Sleep(10000);
            }

            // Runs once the shutdown flag is seen, leaving the groups and closing the client.
            Disconnect().Wait();
        }

        private bool IsConnectionValid()
        {

            if (string.IsNullOrEmpty(_primaryConnection)) return false;
     
            if (string.IsNullOrEmpty(_secondaryConnection)) return false;
   
            if (string.IsNullOrEmpty(_hub)) return false;

            return true;
        }

        /// <summary>
        /// Compares only the hub and connection strings; on a change it recopies all cached
        /// settings, keys included, and resets failures before returning true.
        /// </summary>
        private bool HasConnectionChanged()
        {
            bool hasChanged = false;
            if (GeneralConfiguration.WebSocketHub != _hub) hasChanged = true;
            if (GeneralConfiguration.WebSocketPrimary != _primaryConnection) hasChanged = true;
            if (GeneralConfiguration.WebSocketSecondary != _secondaryConnection) hasChanged = true;


            if (hasChanged)
            {
                UpdateSettings(GeneralConfiguration);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Both keys are lowered, so "ABC", "Key1" and channel 2 give "abc-key1-2", and keys
        /// differing only in case share a group.
        /// </summary>
        private string FormatGroupId(string licenseKey, string macAddress, int channelIndex)
        {
            return licenseKey.ToLower() + "-" + macAddress.ToLower() + "-" + channelIndex.ToString();
        }

        /// <summary>
        /// Only clears the flag; on its next pass the worker runs Connect, which disposes this
        /// client and builds a new one.
        /// </summary>
        private Task Client_Disconnected(WebPubSubDisconnectedEventArgs arg)
        {
            IsConnected = false;

            LogWriter.WriteLine("Client_Disconnected", LogMode.Verbose, SourceThread.WebSocketService);

            return Task.CompletedTask;
        }

        private Task Client_Connected(WebPubSubConnectedEventArgs arg)
        {
            IsConnected = true;

            LogWriter.WriteLine("Client_Connected", LogMode.Verbose, SourceThread.WebSocketService);

            return Task.CompletedTask;
        }

        private Task Client_GroupMessageReceived(WebPubSubGroupMessageEventArgs arg)
        {
            try
            {
                // This client sends its replies and status to the same groups it joins, so its own
                // messages come back here and are skipped rather than parsed as new requests.
                if (arg.Message.FromUserId == _playerId) return Task.CompletedTask;

                LogWriter.WriteLine($"Receive group message from {arg.Message.Group}: {arg.Message.Data}", LogMode.Verbose, SourceThread.WebSocketService);

                // The message body is the JSON of a PlayerRequest; it is turned into a single
                // command and the parse result is handed back to the request before it is
                // serialized.
                PlayerRequest request = JsonSerializer.Deserialize<PlayerRequest>(arg.Message.Data.ToString());
                request.Result(PlayerEventHandler.Parse(new System.Collections.Generic.List<PlayerCommand> { request.ToPlayerCommand() }));

                LogWriter.WriteLine("Sending response to " + arg.Message.Group + ": " + request.Response, LogMode.Verbose, SourceThread.WebSocketService);

                // The reply goes to the group of the request's ChannelIndex, not necessarily the
                // group it arrived on; the send is not awaited, so the handler returns at once and
                // a send failure is not caught here.
                _webPubSubClient?.SendToGroupAsync(FormatGroupId(_licenseKey, _playerId, request.ChannelIndex), BinaryData.FromString(JsonSerializer.Serialize(request)));

                return Task.CompletedTask;

            }
            catch (Exception ex)
            {
                LogWriter.WriteLine("Client_GroupMessageReceived " + ex.ToString(), LogMode.Error, SourceThread.WebSocketService);
                // The exception is returned as a faulted task rather than thrown.
                return Task.FromException(ex);
            }
        }

        /// <summary>
        /// Parses server messages the same way as group requests but sends no reply.
        /// </summary>
        private Task Client_ServerMessageReceived(WebPubSubServerMessageEventArgs arg)
        {
            try

            {

                LogWriter.WriteLine($"Receive message from server: {arg.Message.Data}", LogMode.Verbose, SourceThread.WebSocketService);

                PlayerRequest request = JsonSerializer.Deserialize<PlayerRequest>(arg.Message.Data.ToString());
                request.Result(PlayerEventHandler.Parse(new System.Collections.Generic.List<PlayerCommand> { request.ToPlayerCommand() }));

                return Task.CompletedTask;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine("Client_ServerMessageReceived " + ex.ToString(), LogMode.Error, SourceThread.WebSocketService);
                return Task.FromException(ex);
            }
        }

        /// <summary>
        /// Builds a Status command for the event's channel, sends its JSON to that channel's group
        /// and also returns the JSON to whoever raised the event.
        /// </summary>
        private string PlayerEventHandler_StatusEvent(object sender, Torrino.Shared.Server.PlayerEventArgs e)
        {
            try
            {
                // While disconnected no status is sent and the raiser gets an empty string.
                if (!IsConnected) return string.Empty;

                PlayerCommand playerCommand = new PlayerCommand(0, PlayerCommands.Status, null, e.Channel);

                var result = PlayerEventHandler.Parse(new System.Collections.Generic.List<PlayerCommand> { playerCommand });

                // Only the first parse result is used; its value and command form the body sent
                // for the channel.
                PlayerRequest request = new PlayerRequest
                {
                    ChannelIndex = e.Channel,
                    Response = result[0].Value,
                    Command = result[0].Command
                };

          
                string response = JsonSerializer.Serialize(request);

                var groupId = FormatGroupId(_licenseKey, _playerId, request.ChannelIndex);

                LogWriter.WriteLine("Status event detected " + groupId + ": " + request.Response, LogMode.Verbose, SourceThread.WebSocketService);

                _webPubSubClient?.SendToGroupAsync(groupId, BinaryData.FromString(response));

              
                return response;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine("PlayerEventHandler_StatusEvent " + ex.ToString(), LogMode.Error, SourceThread.WebSocketService);
                return string.Empty;
            }

        }


    } // WebSocketService
}
