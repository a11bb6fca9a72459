/*
 * Describes one named band, with its Min and Max bounds and a Count value.
 */
using System.CodeDom;

namespace Torrino.Shared.Player
{
    public class Energy
    {
        public string Name { get; set; }
		public int Min { get; set; }
		public int Max { get; set; }
        public int Count { get; set; }
    }
}
