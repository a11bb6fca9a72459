/*
 * Serves one connected remote-control client over an already upgraded socket. It pushes player,
 * channel, downloader and server changes to the client and accepts channel-switch requests from
 * it. Connect runs the receive loop. On its first pass it subscribes every push handler and asks
 * the server and downloader to refresh, then it reads frames until the client closes or an error
 * ends the loop. Each handler builds a Payload, serializes it to JSON, wraps it in a text frame
 * from the base class and sends it on the shared socket. The shared _shutdownSocket flag stops all
 * sends once the socket is gone, and Disconnect closes the socket and removes every subscription.
 */
using System;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Torrino.Shared.Downloader;
using Torrino.Shared.Encryption;
using Torrino.Shared.Logging;
using Torrino.Shared.Player;
using Torrino.Shared.Player.App;
using Torrino.Shared.Server;
using Torrino.Shared.Web;

namespace Torrino.Shared.Player.Remote.Server
{
    public class WebSocket : WebSocketBase
    {
        /// <summary>
        /// Socket received after the HTTP upgrade; this class closes and disposes it in Disconnect.
        /// </summary>
        private readonly Socket _socket;
        /// <summary>
        /// Index into DownloadPlayer.Channels of the channel whose position, status, refresh and
        /// notification events this client follows; ChangeChannel moves it.
        /// </summary>
        private int _channelIndex;
        /// <summary>
        /// Keeps the subscriptions in Connect to a single pass even though they sit inside the
        /// loop.
        /// </summary>
        private bool _subscribedEvents = false;
        /// <summary>
        /// Set once the socket is found null or disposed or Disconnect has run; every send path
        /// checks it and returns without sending.
        /// </summary>
        private bool _shutdownSocket = false;

        public WebSocket(int channelIndex, Socket socket)
        {
            _channelIndex = channelIndex;
            _socket = socket;
        }

        public void Connect()
        {
            try
            {
                LogWriter.WriteLine("HttpWebSocket Connect()", LogMode.Debug, SourceThread.RemoteServer);

                // The loop ends through the break on a closed connection, the return on
                // ThreadAbortException, or an exception reaching the outer catch.
                while (!DownloadPlayer.ModeShutdownApp || !HttpServer.ShutdownServer)
                {
                    try
                    {
                        if (!_subscribedEvents)
                        {
                            // Set first, so this block runs at most once per connection.
                            _subscribedEvents = true;
                            PlayerEventHandler.RemoteShutdownEvent += PlayerEventHandler_RemoteShutdownEvent;
                            PlayerEventHandler.StatusEvent += PlayerEventHandler_StatusEvent;
                            PlayerEventHandler.RemoteRefreshEvent += PlayerEventHandler_RemoteRefreshEvent;
                            PlayerEventHandler.RemoteNotificationEvent += PlayerEventHandler_RemoteNotificationEvent;
                            DownloadPlayer.Channels[_channelIndex].PositionChangedEvent += HttpProcessor_PositionChangedEvent;
                            DownloadPlayer.Downloader.DownloaderChangedEvent += Downloader_DownloaderChangedEvent;
                            DownloadPlayer.Server.ServerStateChangedEvent += Server_ServerStateChangedEvent;
                            // Runs after the handlers are attached, so any state events raised by
                            // the refresh already reach this client.
                            OnConnect();
                        }

                        // A new buffer is used for each receive. Whatever one Receive returns is
                        // treated as one frame, and a frame whose declared length exceeds this
                        // buffer is rejected by ParsePayloadFromFrame and skipped.
                        byte[] bytes = new byte[1000000];
                        int received = _socket.Receive(bytes);

                        // Zero bytes means the peer closed the TCP connection. Otherwise the first
                        // byte is tested against the close opcode (8). Either case ends the loop,
                        // and the finally block then disconnects.
                        if (received == 0 || (bytes[0] & (byte)Opcode.CloseConnection) == (byte)Opcode.CloseConnection)
                        {
                            LogWriter.WriteLine(@"Websocket client disconnected.", LogMode.Verbose, SourceThread.RemoteServer);
                            break;
                        }

                        // Null comes back for an empty or unparsable frame; it is skipped and the
                        // next frame is read.
                        byte[] data = ParsePayloadFromFrame(bytes);
                        if (data == null) continue;

                        // Convert byte[] to string
                        string finalData = Encoding.UTF8.GetString(data);

                        if (finalData == null) continue;

                        // The text is expected to be a JSON Payload; only SetChannel is acted on
                        // and other ids are ignored.
                        var payload = JsonSerializer.Deserialize<Payload>(finalData);

                        if (payload == null) continue;

                        if (payload.Id == PayloadType.SetChannel)
                        {
                            // Value goes through Convert.ToInt32 to become the new index; if that
                            // conversion throws, the exception leaves the loop and the connection
                            // is closed.
                            ChangeChannel(Convert.ToInt32(payload.Value));
                        }
                    }
                    catch (ThreadAbortException)
                    {
                        // Returning here still runs the finally block, so an aborted thread also
                        // disconnects.
                        return;
                    }
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception exp)
            {
                // Any other error ends the connection; it is logged here and the finally block
                // disconnects.
                LogWriter.WriteLine("HttpWebSocket " + exp.Message + ", Closing Socket.", LogMode.Error, SourceThread.RemoteServer);
            }
            finally
            {
                Disconnect();
            }
        }

        /// <summary>
        /// Logout must come first, because Disconnect closes the socket and sets _shutdownSocket,
        /// after which Logout would send nothing.
        /// </summary>
        private void PlayerEventHandler_RemoteShutdownEvent(object sender, PlayerEventArgs e)
        {
            Logout();
            Disconnect();
        }

        /// <summary>
        /// Can be reached from the remote shutdown handler and again from Connect's finally block.
        /// Removing a handler that is no longer attached is a no-op for C# events, so a second call
        /// only closes an already closed socket.
        /// </summary>
        public void Disconnect()
        {
            LogWriter.WriteLine("HttpWebSocket Disconnect()", LogMode.Debug, SourceThread.RemoteServer);

            _socket?.Close();
            _socket?.Dispose();

            // Marks the connection dead so any handler invoked after this point returns before
            // sending.
            _shutdownSocket = true;
            PlayerEventHandler.RemoteShutdownEvent -= PlayerEventHandler_RemoteShutdownEvent;
            PlayerEventHandler.StatusEvent -= PlayerEventHandler_StatusEvent;
            PlayerEventHandler.RemoteRefreshEvent -= PlayerEventHandler_RemoteRefreshEvent;
            PlayerEventHandler.RemoteNotificationEvent -= PlayerEventHandler_RemoteNotificationEvent;
            DownloadPlayer.Downloader.DownloaderChangedEvent -= Downloader_DownloaderChangedEvent;
            DownloadPlayer.Server.ServerStateChangedEvent -= Server_ServerStateChangedEvent;
            // Uses the current _channelIndex, which ChangeChannel keeps in step with the channel
            // the handler is attached to.
            DownloadPlayer.Channels[_channelIndex].PositionChangedEvent -= HttpProcessor_PositionChangedEvent;
        }

        /// <summary>
        /// Errors from either refresh are logged and swallowed, so a failed refresh does not end
        /// the new connection.
        /// </summary>
        private void OnConnect()
        {
            try
            {
                DownloadPlayer.Server.Refresh();
                DownloadPlayer.Downloader.Refresh();
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine("HttpWebSocket OnConnect " + ex.Message, LogMode.Error, SourceThread.RemoteServer);
            }
        }

        private void ChangeChannel(int channelIndex)
        {
            try
            {
                LogWriter.WriteLine("HttpWebSocket WebSocket Change Channel from " + _channelIndex + " to " + channelIndex, LogMode.Verbose, SourceThread.RemoteServer);

                // The new channel is looked up first, so an out-of-range index throws here before
                // anything changes, and the old subscription and index stay as they were.
                var channel = DownloadPlayer.Channels[channelIndex];

                DownloadPlayer.Channels[_channelIndex].PositionChangedEvent -= HttpProcessor_PositionChangedEvent;
                _channelIndex = channelIndex;
                // The position subscription and _channelIndex are moved together, so Disconnect
                // later unsubscribes from the right channel.
                channel.PositionChangedEvent += HttpProcessor_PositionChangedEvent;
                // Pushes the new channel's status at once by calling the status handler directly
                // instead of waiting for a StatusEvent.
                PlayerEventHandler_StatusEvent(null, new PlayerEventArgs(_channelIndex));
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine("HttpWebSocket ChangeChannel() " + ex.Message, LogMode.Error, SourceThread.RemoteServer);
            }
        }

        /// <summary>
        /// Server state goes to this client whatever channel it follows.
        /// </summary>
        private void Server_ServerStateChangedEvent(object sender, ServerEventArgs e)
        {
            if (e == null) return;

            if (_socket == null)
            {
                _shutdownSocket = true;
                return;
            }

            if (_shutdownSocket)
                return;

            Payload payload = new Payload
            {
                Id = PayloadType.ServerState,
                Value = e
            };

            byte[] frame = CreateFrameFromString(JsonSerializer.Serialize(payload));
            // An ObjectDisposedException means the socket is already disposed, and the flag stops
            // later sends; other send errors are only logged and the connection stays open. The
            // other handlers follow the same pattern.
            try
            {
	            _socket.Send(frame);
            }
			catch (ObjectDisposedException)
            {
                _shutdownSocket = true;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine("Websocket " + ex.Message, LogMode.Verbose, SourceThread.RemoteServer);
            }
        }

        /// <summary>
        /// Notifications are forwarded only when their channel is the one this client follows.
        /// </summary>
        private void PlayerEventHandler_RemoteNotificationEvent(object sender, NotificationEventArgs e)
        {
            if (e == null) return;

            if (_socket == null)
            {
                _shutdownSocket = true;
                return;
            }

            if (_shutdownSocket)
                return;

            if (e.Channel != _channelIndex)
                return;

            Payload payload = new Payload
            {
                Id = PayloadType.Notification,
                Value = e
            };

            byte[] frame = CreateFrameFromString(JsonSerializer.Serialize(payload));
            try
            {
	            _socket.Send(frame);
            }
            catch (ObjectDisposedException)
            {
                _shutdownSocket = true;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine("Websocket " + ex.Message, LogMode.Verbose, SourceThread.RemoteServer);
            }
        }

        /// <summary>
        /// Sends a Logout payload with an empty value. Within this class it is called only from the
        /// remote shutdown handler, just before Disconnect.
        /// </summary>
        private void Logout()
        {
            if (_socket == null)
            {
                _shutdownSocket = true;
                return;
            }

            if (_shutdownSocket)
                return;

            Payload payload = new Payload
            {
                Id = PayloadType.Logout,
                Value = string.Empty
            };

            byte[] frame = CreateFrameFromString(JsonSerializer.Serialize(payload));
            try
            {
	            _socket.Send(frame);
            }
            catch (ObjectDisposedException)
            {
                _shutdownSocket = true;
            }
            catch (Exception exp)
            {
                LogWriter.WriteLine("Websocket " + exp.Message, LogMode.Verbose, SourceThread.RemoteServer);
            }
        }

        /// <summary>
        /// Like server state, downloader changes are sent whatever channel the client follows.
        /// </summary>
        private void Downloader_DownloaderChangedEvent(object sender, DownloaderEventArgs e)
        {
            if (e == null) return;

            if (_socket == null)
            {
                _shutdownSocket = true;
                return;
            }

            if (_shutdownSocket)
                return;

            Payload payload = new Payload
            {
                Id = PayloadType.DownloaderState,
                Value = e
            };

            byte[] frame = CreateFrameFromString(JsonSerializer.Serialize(payload));
            try
            {
	            _socket.Send(frame);
            }
            catch (ObjectDisposedException)
            {
                _shutdownSocket = true;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine("Websocket " + ex.Message, LogMode.Verbose, SourceThread.RemoteServer);
            }
        }

        /// <summary>
        /// Whole-second count (DateTime ticks divided by ticks per second) of the last position
        /// update sent, used to throttle position pushes.
        /// </summary>
        private long _lastTick = 0;

        private void HttpProcessor_PositionChangedEvent(object sender, PlayItemEventArgs e)
        {
            if (e == null) return;

            if (_socket == null)
            {
                _shutdownSocket = true;
                return;
            }

            if (_shutdownSocket)
                return;

            // Two events 0.7 s apart inside the same second give the same value, so only the first
            // is sent. The first event after the second rolls over gets a new value and is sent.
            var ticks = System.DateTime.Now.Ticks / System.TimeSpan.TicksPerSecond;

            if (ticks == _lastTick) return;

            _lastTick = ticks;

            // The playback state comes from the followed channel rather than the event sender, and
            // the cast truncates the position to whole seconds.
            MediaPlayerState state = new MediaPlayerState
            {
                State = DownloadPlayer.Channels[_channelIndex].CurrentState,
                Position = (int)e.Item.PositionInSeconds,
                Duration = e.Item.DurationInSeconds,
                Progress = e.Item.Progress,
                FileName = e.Item.FileName
            };

            Payload payload = new Payload
            {
                Id = PayloadType.PlaybackState,
                Value = state
            };

            byte[] frame = CreateFrameFromString(JsonSerializer.Serialize(payload));
            try
            {
	            _socket.Send(frame);
            }
            catch (ObjectDisposedException)
            {
                _shutdownSocket = true;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine("Websocket " + ex.Message, LogMode.Verbose, SourceThread.RemoteServer);
            }
        }

        /// <summary>
        /// Returns an empty string on every path and only forwards a Refresh request, with an empty
        /// value, to a client following the event's channel.
        /// </summary>
        private string PlayerEventHandler_RemoteRefreshEvent(object sender, PlayerEventArgs e)
        {
            if (e.Channel != _channelIndex) return string.Empty;

            if (_socket == null)
            {
                _shutdownSocket = true;
                return string.Empty;
            }

            if (_shutdownSocket)
                return string.Empty;

            Payload payload = new Payload
            {
                Id = PayloadType.Refresh,
                Value = string.Empty
            };

            byte[] frame = CreateFrameFromString(JsonSerializer.Serialize(payload));
            try
            {
	            _socket.Send(frame);
            }
            catch (ObjectDisposedException)
            {
                _shutdownSocket = true;
                return string.Empty;
            }
            catch (Exception exp)
            {
                LogWriter.WriteLine("Websocket " + exp.Message, LogMode.Verbose, SourceThread.RemoteServer);
            }

            return string.Empty;
        }

        /// <summary>
        /// Runs a single Status command for the event's channel through PlayerEventHandler.Parse
        /// and sends the first result as ChannelState.
        /// </summary>
        private string PlayerEventHandler_StatusEvent(object sender, PlayerEventArgs e)
        {
            if (e.Channel != _channelIndex) return string.Empty;

            if (_socket == null)
            {
                _shutdownSocket = true;
                return string.Empty;
            }

            if (_shutdownSocket)
                return string.Empty;

            var results = PlayerEventHandler.Parse(new System.Collections.Generic.List<PlayerCommand>()
            {
                new PlayerCommand(0, PlayerCommands.Status, new System.Collections.Generic.List<string>(), e.Channel)
            });

            Payload payload = new Payload
            {
                Id = PayloadType.ChannelState,
                Value = results[0].Value
            };

            byte[] frame = CreateFrameFromString(JsonSerializer.Serialize(payload));
            try
            {
	            _socket.Send(frame);
            }
            catch (ObjectDisposedException)
            {
                _shutdownSocket = true;
                return string.Empty;
            }
            catch (Exception exp)
            {
                LogWriter.WriteLine("Websocket " + exp.Message, LogMode.Verbose, SourceThread.RemoteServer);
            }

            // Returns the status text after a send attempt that did not hit a disposed socket; for
            // another channel, a dead connection or a disposed socket it returns an empty string.
            return results[0].Value;
        }
    }
}
