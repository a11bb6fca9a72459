/*
 * Data contract holding a client's theme and behaviour switches. It covers language, fonts, a
 * palette of SkinColor values, border widths and a corner radius, track limits, screen and button
 * toggles, an idle timeout, a time format, brand strings and two artwork seeds. It has no
 * constructor and no logic. Every member except the two seeds starts at its type's default (null,
 * zero or false) until a caller or a deserializer sets it.
 */
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

#pragma warning disable 1591

namespace Torrino.Shared.Discover
{
    /// <summary>
    /// No DataMember here sets Order, so DataContractSerializer writes the members alphabetically
    /// by name, not in declared order. Giving Order to only some of them would move those after all
    /// the unordered ones.
    /// </summary>
    [DataContract(Name = "DiscoverSkin")]
    public class DiscoverSkin
    {
        [DataMember(Name = "Language")]
        public DiscoverLanguage Language { get; set; }

        [DataMember(Name = "ImageSeed")]
        public string ImageSeed { get; set; }

        [DataMember(Name = "FontHeading1")]
        public string FontHeading1 { get; set; }

        [DataMember(Name = "FontTitle1")]
        public string FontTitle1 { get; set; }

        [DataMember(Name = "FontBody1")]
        public string FontBody1 { get; set; }

        [DataMember(Name = "FontButton1")]
        public string FontButton1 { get; set; }

        [DataMember(Name = "TopMenuBarBackgroundColor")]
        public SkinColor TopMenuBarBackgroundColor { get; set; }

        [DataMember(Name = "BackgroundColor1")]
        public SkinColor BackgroundColor1 { get; set; }

        [DataMember(Name = "ButtonBackgroundColor1")]
        public SkinColor ButtonBackgroundColor1 { get; set; }

        [DataMember(Name = "ButtonBackgroundColor2")]
        public SkinColor ButtonBackgroundColor2 { get; set; }

        [DataMember(Name = "ButtonForegroundColor1")]
        public SkinColor ButtonForegroundColor1 { get; set; }

        [DataMember(Name = "ButtonForegroundColor2")]
        public SkinColor ButtonForegroundColor2 { get; set; }
       
        [DataMember(Name = "HighlightColor1")]
        public SkinColor HighlightColor1 { get; set; }

        [DataMember(Name = "TextColor1")]
        public SkinColor TextColor1 { get; set; }

        [DataMember(Name = "TextColor2")]
        public SkinColor TextColor2 { get; set; }

        [DataMember(Name = "TextColor3")]
        public SkinColor TextColor3 { get; set; }

        [DataMember(Name = "TextColor4")]
        public SkinColor TextColor4 { get; set; }

        [DataMember(Name = "TextColor5")]
        public SkinColor TextColor5 { get; set; }

        [DataMember(Name = "TextShadow1")]
        public SkinColor TextShadow1 { get; set; }

        [DataMember(Name = "OverlayTransparent1")]
        public SkinColor OverlayTransparent1 { get; set; }

        /// <summary>
        /// This is a plain int with no range check. Its unset default of 0 is also a legal value,
        /// so a missing value cannot be told apart from an explicit zero.
        /// </summary>
        [DataMember(Name = "ArtworkImageCornerRoundedRadius")]
        public int ArtworkImageCornerRoundedRadius { get; set; }

        /// <summary>
        /// Both track limits read as 0 when unset, and nothing here rejects negative values.
        /// </summary>
        [DataMember(Name = "MaxTrackPerUser")]
        public int MaxTrackPerUser { get; set; }

        [DataMember(Name = "MaxTrackPerZone")]
        public int MaxTrackPerZone { get; set; }

        [DataMember(Name = "ShowRequestInfoButton")]
        public bool ShowRequestInfoButton { get; set; }

        [DataMember(Name = "ShowRequestPreviewButton")]
        public bool ShowRequestPreviewButton { get; set; }

        [DataMember(Name = "ShowDetailsTextOnNowPlaying")]
        public bool ShowDetailsTextOnNowPlaying { get; set; }

        [DataMember(Name = "EnableRotationToLandscape")]
        public bool EnableRotationToLandscape { get; set; }

        [DataMember(Name = "SkipGenreSelectionScreen")]
        public bool SkipGenreSelectionScreen { get; set; }

        [DataMember(Name = "RemoveBackToChannelsButton")]
        public bool RemoveBackToChannelsButton { get; set; }

        [DataMember(Name = "DiscreteAreaBorderColor")]
        public SkinColor DiscreteAreaBorderColor { get; set; }

        [DataMember(Name = "DiscreteAreaBorderWidth")]
        public int DiscreteAreaBorderWidth { get; set; }

        [DataMember(Name = "DiscreteAreaBackgroundColor")]
        public SkinColor DiscreteAreaBackgroundColor { get; set; }

        [DataMember(Name = "StandOutAreaBorderColor")]
        public SkinColor StandOutAreaBorderColor { get; set; }

        [DataMember(Name = "StandOutAreaBorderWidth")]
        public int StandOutAreaBorderWidth { get; set; }

        [DataMember(Name = "StandOutAreaBackgroundColor")]
        public SkinColor StandOutAreaBackgroundColor { get; set; }

        /// <summary>
        /// Stored in an int, so the largest timeout is 2,147,483,647 ms, about 24.8 days; for
        /// example, 30000 means 30 seconds.
        /// </summary>
        [DataMember(Name = "IdleTimeoutInMilliseconds")]
        public int IdleTimeoutInMilliseconds { get; set; }

        [DataMember(Name = "TimeDisplayFormat")]
        public string TimeDisplayFormat { get; set; }

        [DataMember(Name = "BrandUrl1")]
        public string BrandUrl1 { get; set; }

        [DataMember(Name = "BrandHashTag1")]
        public string BrandHashTag1 { get; set; }

        [DataMember(Name = "TakeawayPlaylistUrl")]
        public string TakeawayPlaylistUrl { get; set; }

        /// <summary>
        /// The "0" initializer applies only when the object is created with new.
        /// DataContractSerializer and DataContractJsonSerializer create instances without running
        /// initializers, so a payload lacking this member deserializes to null, not "0"; the same
        /// holds for StyleArtworkSeed.
        /// </summary>
        [DataMember(Name = "TrackArtworkSeed")]
        public string TrackArtworkSeed { get; set; } = "0";

		[DataMember(Name = "StyleArtworkSeed")]
		public string StyleArtworkSeed { get; set; } = "0";
	}
}
