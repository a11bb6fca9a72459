/*
 * Serves the remote-control role with TcpListener. Start stores the settings and builds
 * PlayerInformation, then a supervisor polls every ten seconds and, when the listening addresses
 * change, calls Stop and then StartListening. StartListening runs Listen on a private HttpServer2
 * per address, and each accepted client's socket goes to an HttpProcessor on its own thread. Its
 * static ShutdownServer and serverCertificate are separate from HttpServer's and shared among
 * HttpServer2 instances.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Torrino.Shared.Common;
using Torrino.Shared.Configuration;
using Torrino.Shared.Logging;

namespace Torrino.Shared.Player.Remote.Server
{
    public class HttpServer2
    {
        #region Declarations
        public const string protocolHttps = "https://";
        public const string ProtocolHttp = "http://";
        private readonly bool UseSsl = false;
        private  readonly string sslDirectory = "openssl";  //The directory to store your SSL certificate
        private  readonly string sslCertificate = "downloadplayer.pem";
        /// <summary>
        /// Static, so the last certificate any listener loads is the one every listener passes to
        /// AuthenticateAsServer.
        /// </summary>
        private static X509Certificate serverCertificate; //The certificate object. We will load your certificate and store it in this object.

        private Thread _serverThread;
        private List<Thread>  _httpThreads = new List<Thread>();
        /// <summary>
        /// Holds the addresses listened on. Because it starts empty, the first non-empty poll
        /// result starts the listeners.
        /// </summary>
        private List<string> _ipAddresses = new List<string>();
        private List<string> _channelNames = new List<string>();
        private string _siteName;
        private Guid _licenseKey;
        private int _serverPort;
        private string _rootPath = "";
        /// <summary>
        /// Only the private constructor sets this: the web root folder under _rootPath plus a
        /// trailing separator.
        /// </summary>
        private readonly string _appFolder = "";
        /// <summary>
        /// The address a per-address instance binds. It is empty on the instance Start runs on.
        /// </summary>
        private readonly string _serverIp = "";
        private string _preferredAddress = "";
        private readonly string[] _route = new[] { Folders.DirArtwork, Folders.DirPlaylists, Folders.DirDatabase };
        private bool _remoteEnabled = false;

        public string ValidationCode { get; set; }
        public PlayerConnection PlayerInformation { get; private set; }
        public bool IsRunning { get; private set; }
        /// <summary>
        /// Shared by every HttpServer2 instance. Stop sets it and StartListening clears it.
        /// </summary>
        public static bool ShutdownServer;

        /// <summary>
        /// Comma-joins every network URL, loopback included; a null PlayerInformation or an empty
        /// list gives an empty string.
        /// </summary>
        public string Networks
        {
            get
            {
                if (PlayerInformation?.Network == null)
                {
                    return string.Empty;
                }

                if (PlayerInformation.Network.Count <= 0)
                {
                    return string.Empty;
                }

                string addresses = "";
                foreach (string t in PlayerInformation.Network)
                {
                    addresses += t + ",";
                }

                addresses = addresses.Substring(0, addresses.Length - 1);
                return addresses;
            }
        }

        public string LoopBack => "http://127.0.0.1:" + _serverPort.ToString();

        public string FormatNetworks()
        {
            try
            {
                string addresses = "";
                foreach (string t in PlayerInformation.Network)
                {
                    if (t.Contains("127.0.0.1"))
                    {
                        continue;
                    }

                    addresses += t.Replace(ProtocolHttp, "") + ",";
                }

                // Needs at least one kept entry before Substring removes the trailing comma.
                if (string.IsNullOrEmpty(addresses.Trim()))
                return "";

                addresses = addresses.Substring(0, addresses.Length - 1);
                return addresses;

            }
            catch (Exception e)
            {
                LogWriter.WriteLine("FormatNetworks() " + e.Message, LogMode.Error, SourceThread.RemoteServer);
                return Networks;
            }
        }

        #endregion

        #region Constructors

        public HttpServer2()
        {
           
        }

        /// <summary>
        /// Only StartListening calls this, once per address. The instance keeps serverIp for Listen
        /// and builds its own PlayerInformation.
        /// </summary>
        private HttpServer2(int httpport, string httproot, string serverIp, List<string> channelNames, string siteName, Guid licenceKey, string validcode)
        {
            _channelNames = new List<string>();
            _channelNames.AddRange(channelNames); 
            
            _rootPath = httproot;
            _appFolder = Path.Combine(_rootPath, Folders.DirHttpRoot) + Folders.DirSeperator;
            
            _serverPort = httpport;
            _serverIp = serverIp;
            _licenseKey = licenceKey;
            _siteName = siteName;
            ValidationCode = validcode;
            CreatePlayerInfo();
        }

        #endregion

        #region Sync Methods

        /// <summary>
        /// Nothing catches here, so a bad HttpPort or LicenceKey throws to the caller. The root
        /// folder is created if needed before the supervisor starts.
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
            if (!Directory.Exists(_rootPath)) { Directory.CreateDirectory(_rootPath); }
            // Aborting any earlier supervisor keeps polls from running twice. Running listeners
            // are restarted only when the polled list differs from _ipAddresses.
            _serverThread?.Abort();
            _serverThread = new Thread(RemoteThreadStart) { Name = "Remote Control" };
            _serverThread.Start();
        }

        /// <summary>
        /// Sets the flag, then connects to each listened address so a blocked AcceptTcpClient
        /// returns, then aborts the listener threads. _ipAddresses is kept for the next comparison.
        /// _httpThreads is null afterwards, so a second Stop aborts nothing.
        /// </summary>
        public void Stop()
        {
            try
            {
                ShutdownServer = true;
                if (_ipAddresses != null)
                {
                    foreach (string ip in _ipAddresses)
                    {
                        ShutdownSocket(ip);
                    }
                }

                if (_httpThreads != null)
                {
                    foreach (var t in _httpThreads)
                    {
                        t?.Abort();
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

        /// <summary>
        /// Needs DownloadPlayer.Server and a non-null DownloadPlayer.Channels[1]. Otherwise the
        /// error is logged and the previous PlayerInformation stays.
        /// </summary>
        private void CreatePlayerInfo()
        {
            try
            {
                List<string> lstAddress = GetListeningIps();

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
                    Branding = DownloadPlayer.GeneralSettings.Branding
                };

                foreach (var c in DownloadPlayer.Channels)
                {
                    // A null channel adds a null zone so Zones stays index-aligned with Channels.
                    if (c == null)
                    {
                        PlayerInformation.Zones.Add(null);
                        continue;
                    }

                    PlayerInformation.Zones.Add(c.Settings);
                }
               
                if (!string.IsNullOrEmpty(_preferredAddress))
                {
                    PlayerInformation.Network.Add(ProtocolHttp + _preferredAddress + ":" + _serverPort.ToString());
                }

                foreach (var address in lstAddress)
                {
                    var ipAdd = ProtocolHttp + address + ":" + _serverPort.ToString();
                    if (!PlayerInformation.Network.Contains(ipAdd))
                        PlayerInformation.Network.Add(ipAdd);
                }
            }
            catch (Exception e)
            {
                LogWriter.WriteLine("Failed to create player information." + e.ToString().ToUpper(), LogMode.Error, SourceThread.RemoteServer);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Accepts until the app shuts down or Stop aborts the thread; the finally block stops the
        /// listener either way. A parse, certificate or bind failure is logged and ends the thread,
        /// with no retry until the address list changes. Errors inside the loop are logged and the
        /// next accept follows at once.
        /// </summary>
        private void Listen()
        {
            TcpListener mSocket;

            try
            {
                string safeString = _serverIp;
                var ip = System.Net.IPAddress.Parse(safeString.Trim());

                if (UseSsl)
                {
                    // The certificate file is downloadplayer.pem in the openssl folder under the
                    // application path.
                    string certificate = Path.Combine(DownloadPlayer.GeneralSettings.ApplicationPath, sslDirectory,
                        sslCertificate);
                    serverCertificate = new X509Certificate2(certificate);
                }

                
                mSocket = new TcpListener(ip, _serverPort);
                mSocket.Start();
            }
            catch (Exception e)
            {
                LogWriter.WriteLine("Failed to start remote listening service." + e.ToString().ToUpper(), LogMode.Error, SourceThread.RemoteServer);
                return;
            }

            try
            {
                while (!DownloadPlayer.ModeShutdownApp)
                {
                    try
                    {
                        var socket = mSocket.AcceptTcpClient();

                        if (UseSsl)
                        {
                            var sslStream = new System.Net.Security.SslStream(socket.GetStream(), false);
                            sslStream.AuthenticateAsServer(serverCertificate);
                        }

                        HttpProcessor oProcessor = new HttpProcessor(socket.Client, ValidationCode, _rootPath, _appFolder, _route, "v1/remote/");
                        // The thread is named after the client endpoint, and the ?. leaves just
                        // the prefix if no endpoint is available.
                        var mHttpProcessorThread = new Thread(oProcessor.HttpProcess) { Name = "Remote Processor " + socket.Client.RemoteEndPoint?.ToString() };
                        mHttpProcessorThread.Start();
                    }
                    catch (NullReferenceException)
                    {
                        LogWriter.WriteLine("Accept failed.  Another process might be bound to port " + _serverPort.ToString(), LogMode.Error, SourceThread.RemoteServer);
                    }
                    catch (ThreadAbortException)
                    {
                        return;
                    }
                    catch (Exception e)
                    {
                        LogWriter.WriteLine("Failure in socket listener." + e.Message, LogMode.Error, SourceThread.RemoteServer);
                    }
                }
            }
            finally
            {
                try
                {
                    mSocket?.Stop();
                }
                catch (Exception e)
                {
                    LogWriter.WriteLine("Failure to dispose of socket listener." + e.Message, LogMode.Error, SourceThread.RemoteServer);
                }
            }
        }

        private void RemoteThreadStart()
        {
            LogWriter.WriteLine("Starting Remote Control Server in 10 seconds.", LogMode.Information, SourceThread.RemoteServer);
            while (!DownloadPlayer.ModeShutdownApp)
            {
                Thread.Sleep(10000);
                try
                {
                    List<string> lstListeners = GetListeningIps();
                    if (lstListeners == null)
                    {
                        continue;
                    }

                    //check if network has changed
                    if (!NetworkChanged(_ipAddresses, lstListeners))
                    {
                        continue;
                    }

                    LogWriter.WriteLine("Network change detected, restarting remote", LogMode.Information, SourceThread.RemoteServer);
                    Stop();
                    StartListening();
                }
                catch(Exception e)
                {
                    LogWriter.WriteLine("Failed to start remote thread start." +e.Message, LogMode.Error, SourceThread.RemoteServer);
                }
            }
        }

        /// <summary>
        /// The comparison is order-sensitive, so a reordered but equal list still counts as a
        /// change. A null fresh list throws inside, is logged, and returns false.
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
                return false;
            }
        }

        /// <summary>
        /// With remote access on, the device's addresses are used as returned; otherwise the only
        /// address is 127.0.0.1.
        /// </summary>
        private List<string> GetListeningIps()
        {
            List<string> addresses = new List<string>();

            if (_remoteEnabled)
            {
                addresses = Torrino.Shared.Device.NetworkDevice.GetIpAddress(true, false);
            }
            else
            {
                addresses.Add("127.0.0.1");
            }

            return addresses;
        }

        /// <summary>
        /// ShutdownServer is cleared before any listener starts. _ipAddresses and IsRunning change
        /// only after every thread has launched, so a failure part-way leaves the old list and the
        /// next poll retries.
        /// </summary>
        private void StartListening()
        {
            try
            {
                ShutdownServer = false;
                List<string> lstAddress = GetListeningIps();
                CreatePlayerInfo();
                _httpThreads = new List<Thread>();
                foreach (string address in lstAddress)
                {
                    LogWriter.WriteLine("Starting Remote on " + address, LogMode.Information, SourceThread.RemoteServer);
                    HttpServer2 httpServer = new HttpServer2(_serverPort, _rootPath, address, _channelNames, _siteName, _licenseKey, ValidationCode);
                    var t = new Thread(httpServer.Listen) { Name = "Remote " + address };
                    t.Start();
                    _httpThreads.Add(t);
                }
                _ipAddresses = lstAddress;
                IsRunning = true;
            }
            catch (Exception e)
            {
                LogWriter.WriteLine("Failed to start all remote services." + e.Message, LogMode.Error, SourceThread.RemoteServer);
            }
        }

        /// <summary>
        /// Opens and immediately closes a connection so the listener's blocked accept returns
        /// before the abort. A failed connect is only logged.
        /// </summary>
        private void ShutdownSocket(string ip)
        {
            try
            {
                Socket scClient = new Socket(System.Net.Sockets.AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                var ip2 = System.Net.IPAddress.Parse(ip.Trim());
                var lep = new System.Net.IPEndPoint(ip2, _serverPort);
                scClient.Connect(lep);
                scClient.Shutdown(System.Net.Sockets.SocketShutdown.Both);
                scClient.Close();
                scClient.Dispose();
            }
            catch (Exception e)
            {
                LogWriter.WriteLine("Failed to shutdown socket for " + ip + " " + e.Message, LogMode.Error, SourceThread.RemoteServer);
            }
        }

        

        #endregion
    }
}
