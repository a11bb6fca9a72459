/*
 * Windows version of the player's HTTP API server. Start and Stop run the shared server first,
 * then add or remove four handlers on PlayerEventHandler: settings reload, status report,
 * operating-system restart and master volume. The status handler collects platform and per-channel
 * audio and video details into PlayerMessage entries. The restart handler starts DownloadPatch.exe
 * and ends the Windows Forms message loop. Volume and reload changes are saved through
 * DownloadPlayer.SaveSettings.
 */
using Torrino.Shared.Configuration;
using Torrino.Shared.Device;
using Torrino.Shared.Logging;
using Torrino.Shared.Player;
using Torrino.Shared.Player.App;
using Torrino.Shared.Server;
using Torrino.Shared.Video;
using Torrino.Shared.Web;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using static System.Windows.Forms.Application;

namespace DownloadPlayerWindows;

/// <summary>
///     Service for the player
/// </summary>
public class NativeServer : SharedServer {
    public NativeServer(GeneralConfiguration config) : base(config) { }

    public override void Start(WebApiClientConnectionSettings settings) {
        base.Start(settings);
        // Handlers are linked only after base.Start returns, so they are not attached if the base
        // start throws.
        LinkEvents();
    }

    /// <summary>
    ///     Stop the Http API Service, and un-register events.
    /// </summary>
    public override void Stop() {
        base.Stop();
        UnlinkEvents();
    }

    /// <summary>
    ///     Register events for the api
    /// </summary>
    public override void LinkEvents() {
        // Each call adds the four handlers again; without UnlinkEvents in between, every event
        // would run them twice.
        base.LinkEvents();
        try {
            PlayerEventHandler.ReloadSettingsEvent += PlayerEventHandler_ReloadSettingsEvent;
            PlayerEventHandler.CreateStatusMessageEvent += PlayerEventHandler_CreateStatusMessageEvent;
            PlayerEventHandler.RestartOperatingSystemEvent += PlayerEventHandler_RestartOperatingSystemEvent;
            PlayerEventHandler.MasterVolumeChangedEvent += PlayerEventHandler_MasterVolumeChanged;
        } catch (Exception ex) {
            LogWriter.WriteLine("LinkEvents " + ex.Message, LogMode.Error, SourceThread.Server);
        }
    }

    /// <summary>
    ///     Un-register events for the api
    /// </summary>
    public override void UnlinkEvents() {
        // Removing a handler that was never added has no effect, so Stop is harmless even if Start
        // did not finish linking.
        base.UnlinkEvents();
        try {
            PlayerEventHandler.ReloadSettingsEvent -= PlayerEventHandler_ReloadSettingsEvent;
            PlayerEventHandler.CreateStatusMessageEvent -= PlayerEventHandler_CreateStatusMessageEvent;
            PlayerEventHandler.RestartOperatingSystemEvent -= PlayerEventHandler_RestartOperatingSystemEvent;
            PlayerEventHandler.MasterVolumeChangedEvent -= PlayerEventHandler_MasterVolumeChanged;
        } catch (Exception ex) {
            LogWriter.WriteLine("UnlinkEvents " + ex.Message, LogMode.Error, SourceThread.Server);
        }
    }

    /// <summary>
    /// Each section has its own try/catch, so a failure adds an Error message and the report
    /// continues. System-wide entries go under channel 0. Each player channel then reports under
    /// its own list index, starting from 1.
    /// </summary>
    private List<PlayerMessage> PlayerEventHandler_CreateStatusMessageEvent(object? sender, EventArgs e) {
        var messageBuilder = new MessageBuilder();
        var channel = 0;
        try {
            // Gather System Information
            LogWriter.WriteLine("CreateNativeStatusMessageEvent ", LogMode.Verbose, SourceThread.Server);
            try {
                messageBuilder.Add(channel, PlayerMessages.PlatformVersion, Environment.OSVersion.Version.ToString());
            } catch (Exception c) {
                messageBuilder.Add(channel, PlayerMessages.Error, "Unable to get platform version. " + c.Message);
                LogWriter.WriteLine("CreateNativeStatusMessageEvent " + c.Message, LogMode.Error, SourceThread.Server);
            }
            // Gather System Information
            try {
                // The power state is always reported as "1".
                messageBuilder.Add(channel, PlayerMessages.PowerState, "1");
            } catch (Exception x) {
                messageBuilder.Add(channel, PlayerMessages.PowerState, x.Message);
            }
            // Gather Player Information if available
            if (DownloadPlayer.Channels == null) {
                return messageBuilder.Messages;
            }
            for (channel = 1; channel < DownloadPlayer.Channels.Count; channel++) {
                try {
                    // For Ivideo output the audio entry is "renderer|balance|crossfade duration".
                    // Other modes give "renderer (BassDeviceId)|BassChannelId|crossfade duration".
                    if (DownloadPlayer.Channels[channel].Settings.VideoOutputMode == PlayerOutputMode.Ivideo || DownloadPlayer.Channels[channel].Settings.VideoOutputMode == PlayerOutputMode.Ivideo) {
                        messageBuilder.Add(channel, PlayerMessages.AudioConnection, DownloadPlayer.Channels[channel].Settings.AudioRenderer + "|" + DownloadPlayer.Channels[channel].Settings.Balance + "|" + DownloadPlayer.Channels[channel].Settings.CrossFade.Duration);
                    } else {
                        messageBuilder.Add(channel, PlayerMessages.AudioConnection, DownloadPlayer.Channels[channel].Settings.AudioRenderer + " (" + DownloadPlayer.Channels[channel].Settings.BassDeviceId + ")|" + DownloadPlayer.Channels[channel].Settings.BassChannelId + "|" + DownloadPlayer.Channels[channel].Settings.CrossFade.Duration);
                    }
                } catch (Exception ex) {
                    messageBuilder.Add(channel, PlayerMessages.Error, "Unable to get audio connection. " + ex.Message);
                    LogWriter.WriteLine("CreateSharedStatusMessage " + ex.Message, LogMode.Error, SourceThread.Server);
                }
                try {
                    // Example: output mode M, screen 1, a 1280x720 video window and location (0,0)
                    // with ForceResolution F give "M|1|1280x720|0x0|F". A channel that is not a
                    // NativePlayer makes the size part "x", because string.Format writes nulls as
                    // empty text.
                    messageBuilder.Add(channel, PlayerMessages.VideoConnection, string.Format("{0}|{1}|{2}x{3}|{4}x{5}|{6}",
                        DownloadPlayer.Channels[channel].Settings.VideoOutputMode,
                        DownloadPlayer.Channels[channel].Settings.ScreenIndex,
                        (DownloadPlayer.Channels[channel] as NativePlayer)?.PlayControl.VideoWindowSize.Width,
                        (DownloadPlayer.Channels[channel] as NativePlayer)?.PlayControl.VideoWindowSize.Height,
                        DownloadPlayer.Channels[channel].Settings.LocationX,
                        DownloadPlayer.Channels[channel].Settings.LocationY,
                        DownloadPlayer.Channels[channel].Settings.ForceResolution
                    ));
                } catch (Exception ex) {
                    messageBuilder.Add(channel, PlayerMessages.Error, "Unable to get video connection. " + ex.Message);
                    LogWriter.WriteLine("CreateSharedStatusMessage " + ex.Message, LogMode.Error, SourceThread.Server);
                }
            }
        } catch (Exception ex) {
            LogWriter.WriteLine("ServerProcess Status " + ex.Message, LogMode.Error, SourceThread.Server);
        }
        return messageBuilder.Messages;
    }

    /// <summary>
    /// Wi-Fi details are read only when /usr/bin/check_wifi exists. The Wi-Fi MAC address message
    /// is always appended after a newline. On any exception the result is an empty string.
    /// </summary>
    private string PlayerEventHandler_SubmitNetworkInformation(object sender, PlayerEventArgs e) {
        try {
            var tmpData = string.Empty;
            if (File.Exists("/usr/bin/check_wifi")) {
                var data = NetworkDevice.GetWifiStats();
                tmpData = data.Details;
            }

            tmpData += "\n" + NetworkDevice.GetWifiNetworkMacAddressMessage();
            return tmpData;
        } catch (Exception ex) {
            LogWriter.WriteLine("PlayerEventHandler_SubmitNetworkInformation " + ex.Message, LogMode.Error, SourceThread.Server);
            return string.Empty;
        }
    }

    private void PlayerEventHandler_RestartOperatingSystemEvent(object? sender, RestartOsEventArgs e) {
        try {
            // DownloadPatch.exe is looked up in the folder of the running assembly, not the
            // current working directory.
            var executionFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            if (executionFolder == null) {
                return;
            }
            // When the patch program is missing, the error is logged and the player keeps running;
            // no shutdown is flagged.
            if (!File.Exists(Path.Combine(executionFolder, "DownloadPatch.exe"))) {
                LogWriter.WriteLine("PlayerEventHandler_RestartOperatingSystemEvent " + "DownloadPatch.exe not found.", LogMode.Error, SourceThread.Server);
                return;
            }
            var startInfo = new System.Diagnostics.ProcessStartInfo {
                WorkingDirectory = executionFolder,
                UseShellExecute = true,
                WindowStyle = System.Diagnostics.ProcessWindowStyle.Normal,
                FileName = "DownloadPatch.exe"
            };
            System.Diagnostics.Process.Start(startInfo);
            // The flag is set before the message loop ends, so code that reads it afterwards
            // treats this as a requested shutdown. ModeShutdownByUser is left unset.
            DownloadPlayer.ModeShutdownApp = true;
            // This is Application.Exit, brought in through the static using, not an exit of the
            // process.
            Exit();
        } catch (Exception ex) {
            LogWriter.WriteLine("PlayerEventHandler_RestartOperatingSystemEvent " + ex.Message, LogMode.Error, SourceThread.Server);
        }
    }

    private int PlayerEventHandler_MasterVolumeChanged(object sender, PlayerEventArgs e) {
        try {
            // Example: ExtraData "40" on channel 1 sets MasterVolume to 40, saves channel 1 and
            // returns 40.
            DownloadPlayer.Channels[e.Channel].Settings.MasterVolume = Convert.ToInt32(e.ExtraData);
            DownloadPlayer.SaveSettings(e.Channel);
            return Convert.ToInt32(e.ExtraData);
        } catch (Exception ex) {
            LogWriter.WriteLine("ServerProcess PlayerEventHandler_SetMasterVolume " + ex.Message, LogMode.Error, SourceThread.Server);
            // The fallback returns the parsed number even when the failure was elsewhere. For
            // example, an unknown channel with ExtraData "40" still returns 40, unsaved; ExtraData
            // "abc" returns 0.
            return int.TryParse(Convert.ToString(e.ExtraData), out var volume) ? volume : default;
        }
    }

    private void PlayerEventHandler_ReloadSettingsEvent(object? sender, PlayerEventArgs e) {
        try {
            // The download receives a clone, so the current DownloaderSettings object is not
            // changed directly by it. Afterwards the settings are saved as channel 0.
            ServerSettings.Download(DownloadPlayer.DownloaderSettings.Clone());
            DownloadPlayer.SaveSettings(0);
        } catch (Exception ex) {
            LogWriter.WriteLine("ServerProcess PlayerEventHandler_ReloadSettingsEvent " + ex.Message, LogMode.Error, SourceThread.Server);
        }
    }
}
