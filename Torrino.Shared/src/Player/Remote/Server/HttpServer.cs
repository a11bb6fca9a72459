/*
 * Runs the player's remote-control web server. Start stores the settings, builds the
 * PlayerInformation that remote clients read, and launches a supervisor thread. Every five seconds
 * the supervisor fetches the addresses to listen on; when that list differs from the one in use,
 * it calls Stop and then StartListening. StartListening makes a private HttpServer for each
 * address and runs its Listen on its own thread, where every accepted connection goes to an
 * HttpProcessor on a further thread. The static ShutdownServer flag is shared between the
 * supervising instance and those per-address instances, and that is how Stop reaches their accept
 * loops.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Torrino.Shared.Common;
using Torrino.Shared.Configuration;
using Torrino.Shared.Device;
using Torrino.Shared.Logging;

namespace Torrino.Shared.Player.Remote.Server
{
    public class HttpServer
    {
        /// <summary>
        /// This prefix starts every entry in PlayerInformation.Network, and FormatNetworks strips
        /// it again.
        /// </summary>
        public const string ProtocolHttp = "http://";

        /// <summary>
        /// Holds one listening thread per address. StartListening replaces the list and Stop sets
        /// it to null.
        /// </summary>
        private List<Thread> _httpThreads = new List<Thread>();
        /// <summary>
        /// Holds the addresses the current listeners were started on, and the supervisor compares
        /// fresh results with it. Because it starts empty, the first non-empty result triggers a
        /// start.
        /// </summary>
        private List<string> _ipAddresses = new List<string>();
        private List<string> _channelNames = new List<string>();
        private string _rootPath = "";
        private Thread _serverThread;
        /// <summary>
        /// Only the private constructor sets this, as the web root folder under _rootPath plus a
        /// trailing separator.
        /// </summary>
        private readonly string _appFolder = "";
        /// <summary>
        /// The one address a per-address instance binds in Listen. It is empty on the instance
        /// built with the public constructor.
        /// </summary>
        private readonly string _serverIp = "";
        private string _siteName;
        private Guid _licenseKey;
        private readonly string[] _route = { Folders.DirArtwork, Folders.DirPlaylists, Folders.DirDatabase };
        private int _serverPort;
        private string _preferredAddress = "";
        /// <summary>
        /// When true, GetListeningIps uses the device's interface addresses; when false, it uses
        /// only loopback.
        /// </summary>
        private bool _remoteEnabled;
              

        public string ValidationCode { get; set; }
        public PlayerConnection PlayerInformation { get; private set; }
        public bool IsRunning { get; private set; }
        public string Networks
        {
            get
            {
                // Network Address list is NULL, return early.
                if (PlayerInformation?.Network == null) { return string.Empty; }

                // Network Address list is 0, return early.
                if (!(PlayerInformation.Network.Count > 0)) { return string.Empty; }

                // Convert the formated list of Ip Addresses into comma separated string.
                var network = "";

                // Iterate through the Network Address list to build comma separated string.
                foreach (var address in PlayerInformation.Network)
                    network = network + address + ",";

                // Remove last comma.
                network = network.Substring(0, network.Length - 1);

                // Return the comma separated network list.
                return network;
            }
        }
        public string LoopBack => "http://127.0.0.1:" + _serverPort;
        
        private const string AutoLoginLocalHost = "/#/bespoke-events/autoLogin?secret=YOUR_AUTOLOGIN_SECRET";
        /// <summary>
        /// Builds the loopback URL with the AutoLoginLocalHost fragment path appended after the
        /// port.
        /// </summary>
        public string LoopBackAutoLogin => "http://127.0.0.1:" + _serverPort + AutoLoginLocalHost;
        
        /// <summary>
        /// Static, so one value is seen by the supervising instance and every per-address Listen
        /// loop. Stop sets it and StartListening clears it.
        /// </summary>
        public static bool ShutdownServer;

        public HttpServer() { }
        /// <summary>
        /// Only StartListening calls this, once per address. It copies the channel list, derives
        /// _appFolder, records serverIp for Listen and builds its own PlayerInformation.
        /// </summary>
        private HttpServer(int httpport, string httproot, string serverIp, List<string> channelNames, string siteName, Guid licenceKey, string validcode)
        {
            _channelNames = new List<string>();
            _channelNames.AddRange(channelNames);

            _rootPath = httproot;
            _appFolder = System.IO.Path.Combine(_rootPath, Folders.DirHttpRoot) + Folders.DirSeperator;
            _serverPort = httpport;
            _serverIp = serverIp;
            _licenseKey = licenceKey;
            _siteName = siteName;
            ValidationCode = validcode;

            CreatePlayerInfo();
        }

        /// <summary>
        /// Nothing here catches, so a non-numeric HttpPort or a malformed LicenceKey throws
        /// straight to the caller. PlayerInformation is rebuilt before the supervisor starts.
        /// </summary>
        public void Start(GeneralSettings generalSettings, List<string> channelNames)
        {
            _channelNames = new List<string>();
            _channelNames.AddRange(channelNames);
            _rootPath = generalSettings.ApplicationPath;
            _serverPort = Convert.ToInt32(generalSettings.HttpPort);
            _licenseKey = Guid.Parse(generalSettings.LicenceKey);
            _siteName = generalSettings.SiteName;
            _preferredAddress = generalSettings.HttpIp;
            _remoteEnabled = generalSettings.HttpdAutoStart;
            ValidationCode = generalSettings.HttpdAuthorisationNumber;

            CreatePlayerInfo();

            if (!System.IO.Directory.Exists(_rootPath))
            {
                System.IO.Directory.CreateDirectory(_rootPath);
            }

            // Abort Prevoius thread.            
            _serverThread?.Abort();

            // Aborting the earlier supervisor keeps polls from running twice. Existing listeners
            // stay up and are restarted only when the polled list differs from _ipAddresses.
            _serverThread = new Thread(RemoteThreadStart)
            {
                Name = "Remote Control"
            };
            _serverThread.Start();
        }
        /// <summary>
        /// The order matters. The flag is set first; then a throwaway connection to each address
        /// wakes a Listen loop blocked in Accept so it sees the flag; only then are the threads
        /// aborted. With _httpThreads null afterwards, a repeated Stop aborts nothing.
        /// </summary>
        public void Stop()
        {
            try
            {
                ShutdownServer = true;


                if (_ipAddresses != null)
                {
                    foreach (var ip in _ipAddresses)
                    {
                        ShutdownSocket(ip);
                    }
                }

                if (_httpThreads != null)
                {
                    foreach (var thread in _httpThreads)
                    {
                        thread?.Abort();
                    }
                }
                _httpThreads = null;
                IsRunning = false;
            }
            catch (Exception e)
            {
                LogWriter.WriteLine("Failed to stop the remote server." + e.Message, LogMode.Error, SourceThread.RemoteServer);
            }
        }
        public string FormatNetworks()
        {
            try
            {
                var networkString = "";
                foreach (var address in PlayerInformation.Network)
                {
                    if (address.Contains("127.0.0.1"))
                    {
                        continue;
                    }
                    else
                        networkString = networkString + address.Replace(ProtocolHttp, "") + ",";
                }

                // Guards the Substring below, which needs at least one kept entry to drop the
                // trailing comma.
                if (string.IsNullOrEmpty(networkString.Trim()))
                    return "";
                else
                    return networkString.Substring(0, networkString.Length - 1);
            }
            catch (Exception e)
            {
                LogWriter.WriteLine("FormatNetworks() " + e.Message, LogMode.Error, SourceThread.RemoteServer);
                return Networks;
            }
        }

        /// <summary>
        /// Needs DownloadPlayer.Server and a non-null DownloadPlayer.Channels[1]. Otherwise the
        /// initializer throws, the error is only logged, and the previous PlayerInformation stays.
        /// </summary>
        private void CreatePlayerInfo()
        {
            try
            {
                var listeners = GetListeningIps();

                PlayerInformation = new PlayerConnection
                {
                    Name = _siteName,
                    LicenceKey = _licenseKey,
                    LicenceKeyStatus = DownloadPlayer.Server.LicenseStatus,
                    AuthCode = ValidationCode,
                    Zones = new List<ZoneCore>(),
                    Channels = _channelNames,
                    Version = DownloadPlayer.Version,
                    Network = new List<string>(),
                    Platform = DownloadPlayer.Platform,
                    UserInterface = DownloadPlayer.Channels[1].Settings.UserInterfaceMode,
                    Branding = DownloadPlayer.GeneralSettings.Branding,
                };

                // Create zone information.
                foreach (var channel in DownloadPlayer.Channels)
                {
                    // A null placeholder keeps Zones index-aligned with DownloadPlayer.Channels.
                    if (channel == null)
                    {
                        PlayerInformation.Zones.Add(null);
                    }
                    else
                        PlayerInformation.Zones.Add(channel.Settings);
                }

                // add the preferred address first.
                if (!string.IsNullOrEmpty(_preferredAddress))
                {
                    PlayerInformation.Network.Add(ProtocolHttp + _preferredAddress + ":" + _serverPort);
                }

                // Add each listening address not already in the list.
                foreach (var listener in listeners)
                {
                    var net = ProtocolHttp + listener + ":" + _serverPort;
                    if (!PlayerInformation.Network.Contains(net)) PlayerInformation.Network.Add(net);
                }                
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine("Failed to create player information." + ex.ToString().ToUpper(), LogMode.Error, SourceThread.RemoteServer);
            }
        }
        /// <summary>
        /// Runs on a per-address instance, binding _serverIp on the shared port. A parse or bind
        /// failure, such as the port being taken, is logged and ends the thread. That address is
        /// not retried until the supervisor sees the list change.
        /// </summary>
        private void Listen()
        {
            Socket socket;

            try
            {
                // Create Socket
                var interfaceIp = _serverIp;
                socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

                // Bind socket.
                var host = System.Net.IPAddress.Parse(interfaceIp.Trim());
                var ep = new IPEndPoint(host, _serverPort);

                // Bind and listen.
                socket.Bind(ep);
                socket.Blocking = true;
                socket.Listen(-1);
            }
            catch (Exception e)
            {
                LogWriter.WriteLine("Failed to start remote listening service." + e.ToString().ToUpper(), LogMode.Error, SourceThread.RemoteServer);
                return;
            }

            // The flags are read only between accepts, so a blocked Accept must first be woken by
            // ShutdownSocket.
            while (!DownloadPlayer.ModeShutdownApp && !ShutdownServer)
            {
                try
                {
                    // Accept connection.
                    var clientSocket = socket.Accept();

                    // Get connection.
                    var req = new HttpProcessor(clientSocket, ValidationCode, _rootPath, _appFolder, _route, "v1/remote/");

                    // Process webrequest
                    var thread = new Thread(req.HttpProcess)
                    {
                        Name = "Remote Processor " + clientSocket.RemoteEndPoint
                    };
                    thread.Start();
                }
                catch (NullReferenceException)
                {
                    LogWriter.WriteLine("Accept failed.  Another process might be bound to port " + _serverPort, LogMode.Error, SourceThread.RemoteServer);
                    // The one-second pause keeps a repeatedly failing Accept from spinning.
                    Thread.Sleep(1000);
                }
                catch (System.Threading.ThreadAbortException)
                {
                    return;
                }
                catch (Exception exp)
                {
                    LogWriter.WriteLine("Failure in socket listener." + exp.ToString(), LogMode.Error, SourceThread.RemoteServer);
                    Thread.Sleep(1000);
                }
            }

            try
            {
                socket?.Dispose();
            }
            catch (Exception e)
            {
                LogWriter.WriteLine("Failure to dispose of socket listener." + e.Message, LogMode.Error, SourceThread.RemoteServer);
            }
        }

        private void RemoteThreadStart()
        {
            LogWriter.WriteLine("Starting Remote Control Server in 5 seconds.", LogMode.Information, SourceThread.RemoteServer);

            while (!DownloadPlayer.ModeShutdownApp)
            {
                Thread.Sleep(5000);

                try
                {
                    var ipList = GetListeningIps();

                    if (ipList == null) { continue; }

                    var networkChanged = NetworkChanged(_ipAddresses, ipList);

                    if (!networkChanged) { continue; }

                    LogWriter.WriteLine("Network change detected, restarting remote", LogMode.Information, SourceThread.RemoteServer);

                    Stop();

                    StartListening();
                }
                catch (Exception exp)
                {
                    LogWriter.WriteLine("Failed to start remote thread start." + exp.Message, LogMode.Error, SourceThread.RemoteServer);
                }
            }
        }
        /// <summary>
        /// The comparison is order-sensitive, so ["a","b"] against ["b","a"] counts as a change. A
        /// null current list is a change; a null fresh list throws inside, is logged, and reads as
        /// unchanged.
        /// </summary>
        private static bool NetworkChanged(IList<string> networks, IList<string> listeners)
        {
            try
            {
                if (networks == null)
                {
                    return true;
                }

                if (networks.Count != listeners.Count)
                {
                    return true;
                }

                for (int i = 0; i < networks.Count; i++)
                {
                    if (networks[i] != listeners[i])
                        return true;
                }

                return false;
            }
            catch (Exception e)
            {
                LogWriter.WriteLine("Failure during network status check." + e.Message, LogMode.Error, SourceThread.RemoteServer);
            }
            return false;
        }
        /// <summary>
        /// If GetIpAddress returns an empty list, there is nothing to listen on.
        /// </summary>
        private List<string> GetListeningIps()
        {
            var listeners = new List<string>();

            if (_remoteEnabled)
            {
                listeners = NetworkDevice.GetIpAddress(true, false);
            }
            else
            {
                listeners.Add("127.0.0.1");
            }

            return listeners;
        }
        /// <summary>
        /// ShutdownServer is cleared before any Listen starts, or the new loops would stop at their
        /// first check. _ipAddresses is updated only after every thread has launched. If launching
        /// throws, the old list stays, so the next poll sees a change and retries.
        /// </summary>
        private void StartListening()
        {
            try
            {
                ShutdownServer = false;

                var listeners = GetListeningIps();


                CreatePlayerInfo();

                _httpThreads = new List<Thread>();

                // Start listening on a socket for each interface.
                foreach (var item in listeners)
                {
                    LogWriter.WriteLine("Starting Remote on " + item, LogMode.Information, SourceThread.RemoteServer);
                    
                    var server = new HttpServer(_serverPort, _rootPath, item, _channelNames, _siteName, _licenseKey, ValidationCode);
                    var thread = new Thread(server.Listen)
                    {
                        Name = "Remote " + item
                    };
                    thread.Start();

                    _httpThreads.Add(thread);
                }

                _ipAddresses = listeners;
                IsRunning = true;
            }
            catch (Exception e)
            {
                LogWriter.WriteLine("Failed to start all remote services." + e.Message, LogMode.Error, SourceThread.RemoteServer);
            }
        }
        /// <summary>
        /// Connects and closes at once, only to wake the Listen loop blocked in Accept on that
        /// address. If nothing listens there, the connect fails and is only logged.
        /// </summary>
        private void ShutdownSocket(string ip)
        {
            try
            {
                Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                IPAddress host = System.Net.IPAddress.Parse(ip.Trim());
                IPEndPoint ep = new IPEndPoint(host, _serverPort);

                socket.Connect(ep);
                socket.Shutdown(SocketShutdown.Both);

                socket.Close();
                socket.Dispose();
            }
            catch (Exception e)
            {
                LogWriter.WriteLine("Failed to shutdown socket for " + ip + " " + e.Message, LogMode.Error, SourceThread.RemoteServer);
            }
        }
    }
}
