/*
 * Defines the argument objects that server and player components pass with their events, a
 * MessageBuilder that collects PlayerMessage entries and turns them into text wrapped in <Message>
 * tags, and BaseServer, a base class for a server daemon. The argument types are mostly plain
 * property holders filled by their constructors. RunFileEventArgs is the exception: it splits a
 * command string into a file name and arguments. BaseServer holds the configuration, a
 * PlayerClient, a worker thread and the public check-in flags that the RequestCheckIn methods set.
 * Restart and Dispose both go through Stop.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using Torrino.Shared.Configuration;
using Torrino.Shared.Models;
using Torrino.Shared.Web;
using Torrino.Shared.Player;
using Torrino.Shared.Logging;
using Torrino.Shared.Models.App;
using Torrino.Shared.Web.Api;
using Torrino.Shared;

namespace Torrino.Shared.Server
{
    public class ServerEventArgs : EventArgs
    {
        public ServerEventArgs(string message, bool online,LicenceStatus licenseState)
        {
            Message = message;
            Online = online;
            License = licenseState;
        }

        public string Message { get; set; }
        public bool Online { get; set; }
        public LicenceStatus License { get; set; }
    }

    /// <summary>
    /// The one-argument constructor leaves Key and Data at their "" initializers, so handlers see
    /// empty strings there rather than null.
    /// </summary>
    public class BroadcastMessageEventArgs : EventArgs
    {
        public BroadcastMessageEventArgs(string messageAction)
        {
            Action = messageAction;
        }

        public BroadcastMessageEventArgs(string messageAction, string messageKey, string messageData)
        {
            Action = messageAction;
            Key = messageKey;
            Data = messageData;
        }

        public string Action { get; set; }
        public string Data { get; set; } = "";
        public string Key { get; set; } = "";
    }

    public class DeleteFileEventArgs : EventArgs
    {
        public DeleteFileEventArgs(string fileName)
        {
            FileName = fileName;                        
        }

        public string FileName { get; set; }
    }

    /// <summary>
    /// With the one-argument constructor FilesOnly stays false.
    /// </summary>
    public class DirectoryInfoEventArgs : EventArgs
    {
        public DirectoryInfoEventArgs(string directoryPath)
        {
            Path = directoryPath;
        }

        public DirectoryInfoEventArgs(string directoryPath, bool filesOnly)
        {
            Path = directoryPath;
            FilesOnly = filesOnly;
        }
        
        public string Path { get; set; }
        public bool FilesOnly { get; set; }
    }

    /// <summary>
    /// With the one-argument constructor DestinationFile stays null.
    /// </summary>
    public class DownloadFileEventArgs : EventArgs
    {
        public DownloadFileEventArgs(string sourceFileName)
        {
            SourceFile = sourceFileName;
        }

        public DownloadFileEventArgs(string sourceFileName, string destinationFileName)
        {
            SourceFile = sourceFileName;
            DestinationFile = destinationFileName;
        }

        public string DestinationFile { get; set; }
        public string SourceFile { get; set; }
    }

    /// <summary>
    /// Plain holder for a message string; unlike the other argument types here it does not derive
    /// from EventArgs.
    /// </summary>
    public class EventArgsStatusMessage
    {
        public EventArgsStatusMessage(string message)
        {
            Message = message;
        }

        public string Message { get; set; }
    }

    /// <summary>
    /// The constructor takes the channel first and the fade length second, and assigns them in the
    /// opposite order; Fade holds the number of seconds.
    /// </summary>
    public class FadeEventArgs : EventArgs
    {
        public FadeEventArgs(int channelIndex, int fadeInSeconds)
        {
            Fade = fadeInSeconds;
            Channel = channelIndex;
        }

        public int Channel { get; set; }
        public int Fade { get; set; }
    }

    /// <summary>
    /// FilesOnly is a string that no constructor sets, so it is null until assigned.
    /// </summary>
    public class FileContentsEventArgs : EventArgs
    {
        public FileContentsEventArgs(string filename)
        {
            FileName = filename;            
        }
        public string FileName { get; set; }
        public string FilesOnly { get; set; }
    }

    public class InstallFileEventArgs : EventArgs
    {
        public InstallFileEventArgs(string installPackage)
        {
            Package = installPackage;
        }

        public string Package { get; set; }
    }

    public class LicenseStatusEventArgs : EventArgs
    {
        public LicenseStatusEventArgs(int playerStatus)
        {
            Status = playerStatus;
        }

        public int Status { get; set; }
    }

    /// <summary>
    /// Every constructor sets Channel plus at most one of RequestDate or Lines; whichever is not
    /// set stays null or 0.
    /// </summary>
    public class LoggingEventArgs : EventArgs
    {
        public LoggingEventArgs(int channelNumber)
        {
            Channel = channelNumber;
        }

        public LoggingEventArgs(int channelNumber, string dateRequest)
        {
            RequestDate = dateRequest;
            Channel = channelNumber;
        }

        public LoggingEventArgs(int channelNumber, int numberOfLines)
        {
            Lines = numberOfLines;
            Channel = channelNumber;
        }

        public int Channel { get; set; }
        public int Lines { get; set; }
        public string RequestDate { get; set; }
    }

    public class OpenUrlEventArgs : EventArgs
    {
        public OpenUrlEventArgs(string url, int timeOut)
        {
            Url = url;
            Timeout = timeOut;
        }

        public int Timeout { get; set; }
        public string Url { get; set; }
    }

    public class PlayerCommandEventArgs : EventArgs
    {
        public PlayerCommandEventArgs()
        {
        }

        public PlayerCommandEventArgs(PlayerCommand cmd)
        {
            PlayerCommand = cmd;
        }

        public PlayerCommand PlayerCommand { get; set; }
    }

    /// <summary>
    /// ExtraData is never set by a constructor; the parameterless one leaves Channel at 0 and every
    /// other property at its default.
    /// </summary>
    public class PlayerEventArgs : EventArgs
    {
        public PlayerEventArgs()
        {
        }

        public PlayerEventArgs(int playerChannelIndex)
        {
            Channel = playerChannelIndex;
        }

        public PlayerEventArgs(int playerChannelIndex, bool playerIsAuthorised)
        {
            Channel = playerChannelIndex;
            IsAuthorised = playerIsAuthorised;
        }

        public PlayerEventArgs(int playerChannelIndex, string playerPlaylistName)
        {
            Channel = playerChannelIndex;
            PlaylistName = playerPlaylistName;
        }

        public int Channel { get; set; }
        public string ExtraData { get; set; }
        public bool IsAuthorised { get; set; }
        public string PlaylistName { get; set; }
    }

    /// <summary>
    /// Not an EventArgs type; the three-argument constructor takes shuffle before playnow, the
    /// reverse of UserPlaylistEventArgs' four-argument constructor.
    /// </summary>
    public class PlaylistChangeRequest
    {
        public PlaylistChangeRequest()
        {
        }

        public PlaylistChangeRequest(string filename, bool shuffle, bool playnow)
        {
            FileName = filename;
            Shuffle = shuffle;
            PlayNow = playnow;
        }

        public string FileName { get; set; }
        public bool PlayNow { get; set; }
        public bool Shuffle { get; set; }
    }

    public class RestartOsEventArgs : EventArgs
    {
        public RestartOsEventArgs(bool shutdown)
        {
            Shutdown = shutdown;
        }

        public bool Shutdown { get; set; }
    }

    public class RatingEventArgs : EventArgs
    {
        public RatingEventArgs()
        {
            
        }
        public RatingEventArgs(int channelIndex, string fileName, bool enabled, bool favorite)
        {
            Channel = channelIndex;
            FileName = fileName;
            Enabled = enabled;
            Favorite = favorite; 
        }
        public int Channel { get; set; }
        public string FileName { get; set; }
        /// <summary>
        /// Worked out from FileName on every read, e.g. "music/track01.mp3" gives "track01"; a null
        /// FileName gives null.
        /// </summary>
        public string Reference { get { return Path.GetFileNameWithoutExtension(FileName); } }
        public bool Enabled { get; set; }
        public bool Favorite { get; set; }
    }

    public class RunFileEventArgs : EventArgs
    {
        /// <summary>
        /// Splits the string on commas if it holds any, otherwise on spaces, and drops empty
        /// pieces. The first piece is FileName and the rest are joined into Arguments, each
        /// followed by one space. For example "app.exe,-a,-b" gives "app.exe" and "-a -b ", and
        /// "app.exe -a  -b" gives the same. Spaces inside comma-separated pieces are kept.
        /// "app.exe," yields only one piece, so Arguments stays null. Any exception, such as the
        /// one thrown for null input, is swallowed and leaves both properties null.
        /// </summary>
        public RunFileEventArgs(string runFileString)
        {
            // runFileString is a file with arguments
            try
            {
                if (runFileString.Contains(","))
                {
                    string[] s = runFileString.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                    FileName = s[0];
                    // GetUpperBound(0) + 1 equals s.Length, so the loop visits every piece after
                    // the first; Arguments starts null, which concatenates as an empty string.
                    for (int i = 1; i < s.GetUpperBound(0) + 1; i++)
                    {
                        Arguments = Arguments + s[i] + " ";
                    }
                }
                else if (runFileString.Contains(" "))
                {
                    string[] s = runFileString.Split(" ".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                    FileName = s[0];
                    for (int i = 1; i < s.GetUpperBound(0) + 1; i++)
                    {
                        Arguments = Arguments + s[i] + " ";
                    }
                }
                else
                {
                    // Only this branch sets Arguments to "" explicitly.
                    FileName = runFileString;
                    Arguments = "";
                }
            }
            catch (Exception)
            {
            }
        }

        public string Arguments { get; set; }

        public string FileName { get; set; }
    }

    /// <summary>
    /// The four-argument constructor takes playNow before shuffle; constructors that do not set
    /// ExtraData, PlayNow or Shuffle leave them null or false.
    /// </summary>
    public class UserPlaylistEventArgs : EventArgs
    {
        public UserPlaylistEventArgs()
        {

        }
      
        public UserPlaylistEventArgs(int index)
        {
            Channel = index;
        }

        public UserPlaylistEventArgs(int index, bool playerIsAuthorized)
        {
            Channel = index;
            IsAuthorized = playerIsAuthorized;
        }

        public UserPlaylistEventArgs(int index, string playlistName)
        {
            Channel = index;
            PlaylistName = playlistName;
        }

        public UserPlaylistEventArgs(int index, string playlistName, bool playNow, bool shuffle)
        {
            Channel = index;
            PlaylistName = playlistName;
            Shuffle = shuffle;
            PlayNow = playNow;
        }

        public int Channel { get; set; }
        public string ExtraData { get; set; }
        public bool IsAuthorized { get; set; }
        public string PlaylistName { get; set; }
        public bool PlayNow { get; set; }
        public bool Shuffle { get; set; }
    }

    public class NotificationEventArgs : EventArgs
    {
        public NotificationEventArgs()
        {
        }

        /// <summary>
        /// Parameter order is channel index, type, title, caption.
        /// </summary>
        public NotificationEventArgs(int index, int notifcationType, string title, string caption)
        {
            Channel = index;
            Title = title;
            Caption = caption;
            NotificationType = notifcationType;

        }

        public int Channel { get; set; }
        public string Title { get; set; }
        public string Caption { get; set; }
        public int NotificationType { get; set; }
    }

    /// <summary>
    /// The list is public and can be changed directly; the tag constants are public for use outside
    /// the class, and the Channel pair is not used by ToString here.
    /// </summary>
    public class MessageBuilder
    {
        public const string MessageHeader = "<Message>";
        public const string MessageFooter = "</Message>";
        public const string ChannelHeader = "<Channel>";
        public const string ChannelFooter = "</Channel>";

        public enum StringType
        {
            NoHeaders,
            Message,
            Channel
        }

        public List<PlayerMessage> Messages { get; set; }

        public MessageBuilder()
        {
            Messages = new List<PlayerMessage>();
        }

        /// <summary>
        /// Not tied to IDisposable; it only drops the list. After this call Clear, Add, Remove and
        /// ToString dereference a null list and throw.
        /// </summary>
        public void Dispose()
        {
            Messages = null;
        }

        public void Clear()
        {
            Messages.Clear();
        }

        public void Add(int index, PlayerMessages code, string message)
        {
            Messages.Add(new PlayerMessage(code, message, index));
        }

        public void Add(int index, PlayerMessages code, string message, PlayerCommands command)
        {
            Messages.Add(new PlayerMessage(code, message, index, command));
        }

        /// <summary>
        /// Adds one entry per array element, all with the same code and channel index; an empty
        /// array adds nothing.
        /// </summary>
        public void Add(int index, PlayerMessages code, string[] messages)
        {
            foreach (string s in messages)
            {
                Messages.Add(new PlayerMessage(code, s, index));
            }
        }

        /// <summary>
        /// Here index is a position in the list, not a channel as in Add; an out-of-range position
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        public void Remove(int index)
        {
            Messages.RemoveAt(index);
        }

        /// <summary>
        /// Each message's own ToString goes on its own line between a header and a footer line. Two
        /// messages give "&lt;Message&gt;", m1, m2, "&lt;/Message&gt;", each ended with
        /// Environment.NewLine. An empty list gives string.Empty with no tags at all.
        /// </summary>
        public override string ToString()
        {
            if (Messages.Count > 0)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine(MessageHeader);
                foreach (PlayerMessage m in Messages)
                {
                    sb.AppendLine(m.ToString());
                }
                sb.AppendLine(MessageFooter);
                return sb.ToString();
            }
            return string.Empty;
        }

        /// <summary>
        /// Message mode gives the same text as ToString(); NoHeaders gives only the message lines.
        /// Channel has no case, so in that mode the builder stays empty and the result is an empty
        /// string even when messages exist.
        /// </summary>
        public string ToString(StringType mode)
        {
            if (Messages.Count > 0)
            {
                StringBuilder sb = new StringBuilder();
                switch (mode)
                {
                    case StringType.Message:
                        sb.AppendLine(MessageHeader);
                        foreach (PlayerMessage m in Messages)
                        {
                            sb.AppendLine(m.ToString());
                        }
                        sb.AppendLine(MessageFooter);
                        break;
                    case StringType.NoHeaders:
                        foreach (PlayerMessage m in Messages)
                        {
                            sb.AppendLine(m.ToString());
                        }
                        break;
                }
                return sb.ToString();
            }
            return string.Empty;
        }
    }

    /// <summary>
    /// Holds the configuration, the web client and the worker thread. The check-in flags are plain
    /// auto-properties with no locking.
    /// </summary>
    public class BaseServer : IServiceObject, IDisposable
    {
        protected const string ServiceName = "ServerDaemon";

        protected GeneralConfiguration Settings;

        protected PlayerClient WebService;

        /// <summary>
        /// Never assigned in this class; Thread and ThreadStatus expose it.
        /// </summary>
        protected Thread PlayerThread;

        public const int MaxConnectionAttempts = 4;

        public Thread Thread
        {
            get { return PlayerThread; }
        }

        public LicenceStatus LicenseStatus { get; set; }

        /// <summary>
        /// Aborts the thread and drops the references. After the first call PlayerThread is null,
        /// so later calls only set WebService to null again.
        /// </summary>
        public virtual void Stop()
        {
            if (PlayerThread != null)
            {
                PlayerThread.Abort();
                PlayerThread = null;
            }

            WebService = null;
        }

        public string LastMessage { get; set; }

        /// <summary>
        /// Default does nothing.
        /// </summary>
        public virtual void Start()
        {
        }

        /// <summary>
        /// Calls the parameterless Start, not Start(WebApiClientConnectionSettings). Because Stop
        /// has nulled WebService, the client stays null after a restart unless an override creates
        /// it again.
        /// </summary>
        public virtual void Restart()
        {
            Stop();
            Start();
        }

        /// <summary>
        /// Full check-in: forces status, requests a sync and widens the message mode to All.
        /// </summary>
        public void RequestCheckIn()
        {
            ForceStatus = true;
            SyncStatus = true;
            CurrentMessageMode = ServerMessageType.All;
        }

        /// <summary>
        /// Requests a sync without forcing it. A mode of None stays None; any other mode, All
        /// included, becomes Playing.
        /// </summary>
        public void RequestNormalCheckIn()
        {
            ForceStatus = false;
            SyncStatus = true;
            if (CurrentMessageMode != ServerMessageType.None)
                CurrentMessageMode = ServerMessageType.Playing;
        }

        /// <summary>
        /// Sets only SyncStatus; ForceStatus and the message mode are left as they are.
        /// </summary>
        public void RequestConfiguration()
        {
            SyncStatus = true;
        }

        public bool SyncStatus { get; set; }
        public bool ForceStatus { get; set; }
        public bool SyncServerPlaylistNow { get; set; }

        public bool SendWiFiDetails { get; set; }

        public bool LogSubmitRequest { get; set; }

        protected List<PlayerMessages> PlayerInformation = new List<PlayerMessages>()
        {
            PlayerMessages.SystemTime,
            PlayerMessages.UpTime,
            PlayerMessages.PlaylistLoaded,
            PlayerMessages.TrackPlaying,
            PlayerMessages.ChannelId
        };

        /// <summary>
        /// Same entries in the same order as PlayerInformation, plus DownloadDaemon at the end.
        /// </summary>
        protected List<PlayerMessages> DownloadInformation = new List<PlayerMessages>()
        {
            PlayerMessages.SystemTime,
            PlayerMessages.UpTime,
            PlayerMessages.PlaylistLoaded,
            PlayerMessages.TrackPlaying,
            PlayerMessages.ChannelId,
            PlayerMessages.DownloadDaemon
        };

        /// <summary>
        /// Starts at All; RequestCheckIn and RequestNormalCheckIn change it.
        /// </summary>
        protected ServerMessageType CurrentMessageMode = ServerMessageType.All;

        protected int CheckInCounter = 0;

        /// <summary>
        /// Each of these starts as default(DateTime), that is DateTime.MinValue, until assigned.
        /// </summary>
        protected DateTime DateToday = new DateTime();
        protected DateTime LicenseCheckDate = new DateTime();
        protected DateTime LicenseCertificateDate = new DateTime();
        protected DateTime DateNow = new DateTime();

        protected int LogSubmitDelay = 0;
        /// <summary>
        /// 3600*3 is 10800, which fits the three-hour comment if the delay is counted in seconds.
        /// </summary>
        protected int LogSubmitMaxDelay = 3600*3; // No more than 3 hrs

        /// <summary>
        /// LicenseStatus starts as Error and SendWiFiDetails as true until set otherwise; any
        /// exception is logged and not rethrown.
        /// </summary>
        public BaseServer(GeneralConfiguration settings)
        {
            try
            {
                Settings = settings;

                SendWiFiDetails = true;
                LicenseStatus = LicenceStatus.Error;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine("Error PlayerDaemon " + ex.Message, LogMode.Error, SourceThread.Messenger);
            }
        }

        /// <summary>
        /// Builds a PlayerClient from settings.Clone(), tagged SourceThread.Server, and replaces
        /// any earlier client without stopping it.
        /// </summary>
        public virtual void Start(WebApiClientConnectionSettings settings)
        {
            WebService = new PlayerClient(settings.Clone(), SourceThread.Server);
        }

        /// <summary>
        /// Throws NullReferenceException while PlayerThread is null, for example after Stop.
        /// </summary>
        public ThreadState ThreadStatus
        {
            get { return PlayerThread.ThreadState; }
        }

        /// <summary>
        /// Only the disposing path does any work, and it calls Stop; this class declares no
        /// finalizer.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Stop();
            }
        }

        /// <summary>
        /// Runs Stop through Dispose(true), then suppresses finalization.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
