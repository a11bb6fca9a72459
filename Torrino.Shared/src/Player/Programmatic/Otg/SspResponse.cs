/*
 * Plain data classes for a response holding a list of media items with source, type and pixel
 * size, a duration, a list of impression strings and start and complete tracking lists. Each
 * DataMember name gives the lowercase key that property maps to when serialized.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
namespace Torrino.Shared.Player.Programmatic.Otg
{
    public class Tracking
    {
        [DataMember(Name = "start")] public List<string> Start { get; set; }
        [DataMember(Name = "complete")] public List<string> Complete { get; set; }
    }

    public class MediaItem
    {
        [DataMember(Name = "id")] public string Id { get; set; }
        [DataMember(Name = "src")] public string Src { get; set; }
        [DataMember(Name = "type")] public string Type { get; set; }
        [DataMember(Name = "width")] public int Width { get; set; }
        [DataMember(Name = "height")] public int Height { get; set; }
    }
    public class SspResponse
    {
        [DataMember(Name = "media")] public List<MediaItem> Media { get; set; }
        /// <summary>
        /// Duration is kept as the raw string from the response, and nothing here parses it.
        /// </summary>
        [DataMember(Name = "duration")] public string Duration { get; set; }
        [DataMember(Name = "impression")] public List<string> Impression { get; set; }
        [DataMember(Name = "tracking")] public Tracking Tracking { get; set; }
    }
}
