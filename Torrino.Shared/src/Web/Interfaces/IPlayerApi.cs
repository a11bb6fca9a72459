/*
 * Contract for a player's calls to its server. A player is first found by its install code. After
 * that, most calls are keyed by its licence key, plus a zone id or channel index where they
 * concern a single zone. Status and distribution reports also carry the MAC address.
 */
using System;
using System.Collections.Generic;

using Torrino.Shared.Configuration;
using Torrino.Shared.Downloader;
using Torrino.Shared.Logging;
using Torrino.Shared.Player;
using Torrino.Shared.Web.Api;

namespace Torrino.Shared.Web.Interfaces;

public interface IPlayerApi
{
    PlayerInfoCore SearchPlayer(string installCode);

    #region Player Api
    LicenceStatus GetLicenceStatus(string licenceKey, string macAddress);
    List<ZoneCore> GetPlayerZones(string licenceKey);
    ZoneCore GetPlayerZone(string licenceKey, int channelIndex);
    List<PlayerSettingCore> GetPlayerSettings(string licenceKey);
    bool SubmitDistributionProjectStatus(string licenceKey, string macAddress, DistributionProject distributionProject, long distributionProjectId);
    /// <summary>
    /// Check-in sends the player's messages to the server and receives back the commands the player
    /// should run.
    /// </summary>
    List<PlayerCommand> SubmitPlayerStatus(string licenceKey, string macAddress, List<PlayerMessage> checkInMessages);
    bool SubmitPlayLog(PlayLog playLog, string licenceKey);
    /// <summary>
    /// Tickers are requested for the player's given local date and time.
    /// </summary>
    List<Ticker> GetLiveTickers(string licenceKey, int zoneId, DateTime localDateTime);
    List<ZonePlaylist> GetZonePlaylistTracks(string licenceKey, int zoneId);
    int SyncZonePlaylistTracks(List<ZonePlaylist> zonePlaylists, string licenceKey, int zoneId);

    Dictionary<string, string> GetZoneTelemetry(string licenseKey, int zoneId);

    Dictionary<string, string> GetZoneTriggers(string licenseKey, int zoneId);

    List<Schedule> GetAdvertSchedules(string licenseKey, int zoneId);


    WebSocketConnection GetConnectionSettings(string licenseKey);

    #endregion
}
