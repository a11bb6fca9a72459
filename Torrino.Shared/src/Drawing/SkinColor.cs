/*
 * Stores one RGBA color as four bytes, each 0 to 255, and serializes them as a data contract.
 */
using System.Runtime.Serialization;

namespace Torrino.Shared.Drawing
{
    [DataContract(Name = "SkinColor")]
    public class SkinColor
    {
        /// <summary>
        /// Arguments come in red, green, blue, alpha order. A data contract serializer skips this
        /// constructor and sets the properties directly.
        /// </summary>
        public SkinColor (byte r, byte g, byte b, byte a)
        {
            this.Alpha  = a;
            this.Red    = r;
            this.Green  = g;
            this.Blue   = b;
        }
        
        [DataMember(Name = "Alpha")]
        public byte Alpha { get; set; }

        [DataMember(Name = "Red")]
        public byte Red { get; set; }

        [DataMember(Name = "Green")]
        public byte Green { get; set; }

        [DataMember(Name = "Blue")]
        public byte Blue { get; set; }
    }
}
