/*
 * Bundles five string entries (a seed and four font names) and fourteen nested SkinColor entries
 * into one data contract, each serialized under its DataMember Name.
 */
using Torrino.Shared.Drawing;
using System.Runtime.Serialization;

namespace Torrino.Shared.Models.Ui
{
    [DataContract(Name = "PlayerSkin")]
    public class PlayerSkin
    {
        /// <summary>
        /// ImageSeed is kept as an opaque string; nothing here reads or checks it.
        /// </summary>
        [DataMember(Name = "ImageSeed")]
        public string ImageSeed { get; set; }

        /// <summary>
        /// The font entries are plain strings with no validation, so an unknown or empty value
        /// passes through unchanged.
        /// </summary>
        [DataMember(Name = "FontHeading1")]
        public string FontHeading1 { get; set; }

        [DataMember(Name = "FontTitle1")]
        public string FontTitle1 { get; set; }

        [DataMember(Name = "FontBody1")]
        public string FontBody1 { get; set; }

        [DataMember(Name = "FontButton1")]
        public string FontButton1 { get; set; }

        /// <summary>
        /// A color key missing from the data leaves its property null rather than a default color,
        /// since no SkinColor is created for it. Code drawing with these colors must handle null.
        /// </summary>
        [DataMember(Name = "BackgroundColor1")]
        public SkinColor BackgroundColor1 { get; set; }

        [DataMember(Name = "BackgroundControlColor1")]
        public SkinColor BackgroundControlColor1 { get; set; }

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

        /// <summary>
        /// TextColor1 to TextColor5 are independent members; the digit is part of each key, not an
        /// index into a collection.
        /// </summary>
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
    }
}
