/*
 * Holds mobile connection text fields and formats them as one line. ToString appends each non-null
 * field followed by a space, e.g. Sim "A" and Signal "B" give "A B ", and all nulls give an empty
 * string.
 */
namespace Torrino.Shared.Device
{
    public class MobileData
    {
        public string Sim { get; set; }

        public string Network { get; set; }

        public string Signal { get; set; }

        public string Quality { get; set; }

        public string Details { get; set; }

        public override string ToString()
        {
            string s = "";
            if (null != Sim) s += Sim + " ";
            if (null != Network) s += Network + " ";
            if (null != Signal) s += Signal + " ";
            if (null != Quality) s += Quality + " ";
            if (null != Details) s += Details + " ";
            return s;
        }
    }
}
