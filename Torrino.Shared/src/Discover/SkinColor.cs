/*
 * A serializable RGBA colour with one byte per channel.
 */
using System.Runtime.Serialization;

namespace Torrino.Shared.Discover
{
    [DataContract(Name = "SkinColor")]
    public class SkinColor
    {
        /// <summary>
        /// Takes red, green, blue, alpha in that order. The members have no Order, so
        /// DataContractSerializer writes them alphabetically: Alpha, Blue, Green, Red.
        /// </summary>
        public SkinColor(byte r, byte g, byte b, byte a)
        {
            Alpha = a;
            Red = r;
            Green = g;
            Blue = b;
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
