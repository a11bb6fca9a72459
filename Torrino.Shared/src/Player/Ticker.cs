/*
 * A ticker message with an id, a type, a title and text, serialised by DataContract under fixed
 * member names in a fixed order.
 */
using System.Runtime.Serialization;

namespace Torrino.Shared.Player
{
    [DataContract(Name = "Ticker")]
    public class Ticker
    {
        /// <summary>
        /// The default constructor gives zero ids and empty strings, not null.
        /// </summary>
        public Ticker()
        {
            TickerId = 0;
            TypeId = 0;
            Title = string.Empty;
            Text = string.Empty;
        }

        public Ticker(int tickerId, int typeId, string title, string text)
        {
            TickerId = tickerId;
            TypeId = typeId;
            Title = title;
            Text = text;
        }

        /// <summary>
        /// Order fixes the sequence of members in the serialised output, from TickerId first to
        /// Text last.
        /// </summary>
        [DataMember(Name = "TickerId", Order = 1)]
        public int TickerId { get; set; }

        [DataMember(Name = "TypeId", Order = 2)]
        public int TypeId { get; set; }

        [DataMember(Name = "Title", Order = 3)]
        public string Title { get; set; }

        [DataMember(Name = "Text", Order = 4)]
        public string Text { get; set; }

    }
}
