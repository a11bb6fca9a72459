/*
 * Applies configuration pulled from the server to the general, downloader and per-channel player
 * settings, and saves what changed. Download fetches connection and player settings by licence key
 * and parses each setting name into a ConfigurationAttribute. It passes each attribute to
 * UpdateSetting, which uses an attribute-to-property map and reflection to set the matching
 * property and report whether it changed. UpdateAllChannels applies one setting to every channel
 * and asks each channel to save. Flags gathered during Download decide which stores are written
 * after the loop, so general and downloader settings are written at most once per download.
 */
using Torrino.Shared.Logging;
using Torrino.Shared.Player;
using Torrino.Shared.Web;
using Torrino.Shared.Web.Api;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO.Ports;
using System.Net.NetworkInformation;
using System.Reflection;

namespace Torrino.Shared.Configuration
{
    public static class ServerSettings
    {
        /// <summary>
        /// Update the given settings command across all channels
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        private static void UpdateAllChannels(ConfigurationAttribute name, object value)
        {
            try
            {
                // Starts at channel 1, in line with Download, which treats channel 0 as channel 1.
                // Empty slots are skipped.
                for (var channel = 1; channel < DownloadPlayer.TotalChannels; ++channel)
                {
                    if (DownloadPlayer.Channels[channel] == null) continue;
                    UpdateSetting(DownloadPlayer.Channels[channel].Settings, PlayerSettings.AttributeMap, name, value);
                    // Each channel is asked to save even when UpdateSetting reported no change.
                    DownloadPlayer.Channels[channel].RequestCommand(PlayerCommands.SaveSettings);
                }
            }
            catch (Exception ex)
            {
                // One exception ends the loop, so channels after the failing one are left as they
                // were.
                LogWriter.WriteLine(0, "UpdateAllChannels " + ex, LogMode.Error, SourceThread.Player);
            }
        }

        /// <summary>
        /// Update the settings table for the given setting
        /// </summary>
        public static bool UpdateSetting(object settings, Hashtable attributeMap, ConfigurationAttribute name, object value)
        {
            try
            {
                // Returns false when the map has no property name for this attribute or the
                // settings type has no such public property. This lets one attribute be offered to
                // several maps, and only the maps that know it change.
                if (!attributeMap.ContainsKey(name)) return false;
                var propertyName = attributeMap[name];

                var type = settings.GetType();
                var propertyInfo = type.GetProperty((string)propertyName);
                if (propertyInfo == null) return false;

                if (propertyInfo.PropertyType.IsEnum)
                {
                    // Enum values parse case-insensitively, so "fast" and "FAST" both match a
                    // member named Fast. An unknown name throws, and the catch returns false.
                    var val = Enum.Parse(propertyInfo.PropertyType, value.ToString(), true);
                    // The property is set, and true returned, only when the parsed value differs
                    // from the current one. Callers use true to decide whether to save.
                    if (!propertyInfo.GetValue(settings, null).Equals(val))
                    {
                        LogWriter.WriteLine(0, propertyName + " value changed to " + value, LogMode.Verbose, SourceThread.Player);
                        propertyInfo.SetValue(settings, val, null);
                        return true;
                    }
                }
                else
                {
                    // Convert.ChangeType parses strings with the invariant culture and throws on
                    // values it cannot convert, such as "abc" into int. Either way the result is
                    // false.
                    var val = Convert.ChangeType(value, propertyInfo.PropertyType, CultureInfo.InvariantCulture);
                    // object.Equals also copes with a null current value, such as an unset string
                    // property.
                    if (!object.Equals(propertyInfo.GetValue(settings, null), val))
                    {
                        LogWriter.WriteLine(0, propertyName + " value changed to " + value, LogMode.Verbose, SourceThread.Player);
                        propertyInfo.SetValue(settings, val, null);
                        return true;
                    }
                }

                return false;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(0, "UpdateSetting " + ex, LogMode.Error, SourceThread.Player);
                return false;
            }
        }
        /// <summary>
        /// Download the latest settings from the server
        /// Use the license key to identify which settings to download
        /// </summary>
        public static bool Download(WebApiClientConnectionSettings connectionSettings)
        {
            try
            {
                var webApiService = new PlayerClient(connectionSettings.Clone(), SourceThread.Server);
                var hasChanges = false;

                // GET CONNECTION
                LogWriter.WriteLine("Downloading Connection Strings Configuration...", LogMode.Debug, SourceThread.Server);
                // Connection settings are applied first, and a true result from Update marks the
                // general settings for saving.
                var webSocketSettings = webApiService.GetConnectionSettings(DownloadPlayer.GeneralSettings.LicenceKey);
                if (DownloadPlayer.GeneralSettings.Update(webSocketSettings)) hasChanges = true;

                // GET SETTINGS
                LogWriter.WriteLine("Downloading New Configuration...", LogMode.Debug, SourceThread.Server);
                var settings = webApiService.GetPlayerSettings(DownloadPlayer.GeneralSettings.LicenceKey);
                if (settings == null)
                {
                    LogWriter.WriteLine("No settings from server.", LogMode.Verbose, SourceThread.Server);
                    // A null list means nothing from the list was applied; the finally block still
                    // logs completion.
                    return false;
                }

                var downloaderChanged = false;
                var playerChanges = new List<int>();
                foreach (var ps in settings)
                {
                    var name = ps.Name;
                    var value = ps.Value;
                    var channelNo = ps.ChannelNo;
                    LogWriter.WriteLine("Setting " + name + " to " + value.ToString(), LogMode.Verbose, SourceThread.Server);
                    // Channel 0 is treated as channel 1, and -1 below means every channel.
                    if (channelNo == 0) channelNo = 1;

                    ConfigurationAttribute attribute;
                    try
                    {
                        // Names parse case-insensitively. An unknown name is logged as a warning,
                        // and only that setting is skipped.
                        attribute = (ConfigurationAttribute)Enum.Parse(typeof(ConfigurationAttribute), name, true);
                    }
                    catch (Exception ex)
                    {
                        LogWriter.WriteLine("Setting Change Request Failed: Can't parse " + name + " this is not a valid typeof(ConfigurationAttribute) " + ex.Message, LogMode.Warning, SourceThread.Server);
                        continue;
                    }

                    // apply to all channels
                    if (channelNo == -1)
                    {
                        // A setting for all channels only touches player settings and saves each
                        // channel at once. It is never offered to the general or downloader maps.
                        UpdateAllChannels(attribute, value);
                        continue;
                    }

                    // update general settings
                    if (UpdateSetting(DownloadPlayer.GeneralSettings, GeneralSettings.AttributeMap, attribute, value)) hasChanges = true;

                    // update downloader settings
                    if (UpdateSetting(DownloadPlayer.DownloaderSettings, DownloadSettings.AttributeMap, attribute, value)) downloaderChanged = true;

                    // update player settings
                    if (channelNo < DownloadPlayer.Channels.Count)
                    {
                        // A channel is added once per changed setting, so it can appear several
                        // times and receive SaveSettings more than once.
                        if (UpdateSetting(DownloadPlayer.Channels[channelNo].Settings, PlayerSettings.AttributeMap, attribute, value)) playerChanges.Add(channelNo);
                    }
                }

                // save general settings if needed
                if (hasChanges)
                {
                    // Writing after the loop saves the general settings once, however many values
                    // changed.
                    DownloadPlayer.GeneralSettings.Write();
                }

                // save downloader settings if needed
                if (downloaderChanged)
                {
                    DownloadPlayer.DownloaderSettings.Write();
                    // The downloader restarts only when one of its settings changed, and only
                    // after those settings were written.
                    DownloadPlayer.Downloader.Restart();
                }

                // save player settings if needed
                foreach (var channelNo in playerChanges)
                {
                    DownloadPlayer.Channels[channelNo].RequestCommand(PlayerCommands.SaveSettings);
                }

                // True means the server list was processed, even if nothing changed. False comes
                // from a null list or an exception.
                return true;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine("Error Channels " + ex.Message, LogMode.Error, SourceThread.Server);
                return false;
            }
            finally
            {
                // Runs on every return path, including failures.
                LogWriter.WriteLine("Download Configuration Complete.", LogMode.Information, SourceThread.Server);
            }
        }

    }
}
