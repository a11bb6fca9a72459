/*
 * Defines the JSON shapes exchanged with the Waved service, plus the endpoint paths and
 * credentials used by TelemetryWorker. Each DataContract class maps the service's snake_case field
 * names onto properties through DataMember names, so property names can differ from the wire
 * names. Of the response fields, the worker reads the token, the zone ids, and the live mood index
 * and vibe level.
 */
namespace Torrino.Shared.Player.Trigger.Waved
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    
#region API Objects

    /// <summary>
    /// Body of the live call for one zone. Mood.Index and Vibe.Level become the telemetry keys mood
    /// and vibe.
    /// </summary>
    [DataContract]
    public class LiveResponse
    {
        [DataMember(Name = "zone_id")] public string ZoneId { get; set; }
        [DataMember(Name = "zone_name")] public string ZoneName { get; set; }
        [DataMember(Name = "mood")] public Mood Mood { get; set; }
        [DataMember(Name = "vibe")] public Vibe Vibe { get; set; }
        [DataMember(Name = "loudness")] public Loudness Loudness { get; set; }
        [DataMember(Name = "music")] public Music Music { get; set; }
        [DataMember(Name = "automation_is_on")]public bool AutomationIsOn { get; set; }
        [DataMember(Name = "timestamp")]public string Timestamp { get; set; }
    }

    [DataContract]
    public class Mood
    {
        /// <summary>
        /// The worker's rules compare this value against the ranges 0 to 3, 4 to 7 and 8 to 10.
        /// </summary>
        [DataMember(Name = "index")] public int Index { get; set; }
        [DataMember(Name = "tag")] public string Tag { get; set; }
    }

    [DataContract]
    public class Vibe
    {
        [DataMember(Name = "level")] public int Level { get; set; }
        [DataMember(Name = "tag")]public string Tag { get; set; }
    }

    [DataContract]
    public class Loudness
    {
        [DataMember(Name = "index")]public int Index { get; set; }
        [DataMember(Name = "tag")] public string Tag { get; set; }
    }

    [DataContract]
    public class Music
    {
        [DataMember(Name = "level")] public int Level { get; set; }
        [DataMember(Name = "automation")]public string Automation { get; set; }
        [DataMember(Name = "muted")]public bool Muted { get; set; }
        [DataMember(Name = "source")] public Source Source { get; set; }
    }

    [DataContract]
    public class Source
    {
        [DataMember(Name = "source_id")]public string SourceId { get; set; }
        [DataMember(Name = "source_name")]public string SourceName { get; set; }
    }

    [DataContract]
    public class ZoneResponse
    {
        [DataMember(Name = "number_of_zones")]public int NumberOfZones { get; set; }
        [DataMember(Name = "automated_zones")]public int AutomatedZones { get; set; }
        /// <summary>
        /// The worker picks an entry by position, derived from the channel index, not by id or
        /// name, so the order the service returns matters.
        /// </summary>
        [DataMember(Name = "zones")]public List<Zone> Zones { get; set; }

    }

    [DataContract]
    public class Zone
    { 
        [DataMember(Name = "zone_id")]public string ZoneId { get; set; }
        [DataMember(Name = "name")]public string Name { get; set; }
        [DataMember(Name = "automated")]public bool Automated { get; set; }
        [DataMember(Name = "automation_is_on")]public bool AutomationIsOn { get; set; }
        [DataMember(Name = "group")]public Group Group { get; set; }
    }

    [DataContract]
    public class Group
    {
        [DataMember(Name = "group_id")]public string GroupId { get; set; }
    }

    [DataContract]
    public class VenueAccess
    {
        /// <summary>
        /// The property is named like the wire field. It is sent as the POST body of the token
        /// call.
        /// </summary>
        [DataMember(Name = "venue_connection_code")]public string venue_connection_code { get; set; }
    }

    [DataContract]
    public class TokenResponse
    {
        /// <summary>
        /// Sent back as "Bearer" plus the token in the Authorization header of the zone and live
        /// calls.
        /// </summary>
        [DataMember(Name = "token")]public string Token { get; set; }
        [DataMember(Name = "token_type")]public string TokenType { get; set; }
        [DataMember(Name = "active")]public bool Active { get; set; }
        [DataMember(Name = "venue")]public Venue Venue { get; set; }
    }

    [DataContract]
    public class Venue
    { 
        [DataMember(Name = "venue_name")]public string VenueName { get; set; }
        [DataMember(Name = "address")]public string Address { get; set; }
        [DataMember(Name = "timezone")]public string Timezone { get; set; }
    }

#endregion

    [DataContract]
    public class WavedSettings
    {
        /// <summary>
        /// Placeholder inside the live path that the worker replaces with a zone id: with id Z1,
        /// data/zones/{zoneId}/live becomes data/zones/Z1/live.
        /// </summary>
        public const string ZoneParameter = "{zoneId}";

        /// <summary>
        /// Relative paths appended directly to the channel's WavedUrl setting, which therefore
        /// needs a trailing slash.
        /// </summary>
        public const string token = "auth/token"; //POST
        public const string zones = "data/zones"; //GET
        public const string live = "data/zones/{zoneId}/live";//GET

        /// <summary>
        /// The default base address of the three calls above (the channel setting WAVEDURL).
        /// </summary>
        public const string Url = "https://api3.waved.co/api/v1/";

        /// <summary>
        /// ClientId and ClientSecret go into the headers of the token call, and VenueAccess becomes
        /// its venue_connection_code body.
        /// </summary>
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
        public string VenueAccess { get; set; }

        public WavedSettings(string clientId, string clientSecret, string venueAccess)
        {
            ClientId = clientId;
            ClientSecret = clientSecret;
            this.VenueAccess = venueAccess;
        }
    }
}
