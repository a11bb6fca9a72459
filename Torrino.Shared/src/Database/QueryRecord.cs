/*
 * Holds a named query with its track count, an optional style id and a selection flag, which both
 * constructors set to true.
 */
namespace Torrino.Shared.Database
{
    /// <summary>
    /// database record for queries
    /// </summary>
    public class QueryRecord
    {
        public QueryRecord(string name, int trackCount)
        {
            Name = name;
            TrackCount = trackCount;
            Selected = true;
        }

        /// <summary>
        /// StyleId stays 0 when the two-argument constructor is used, because the int keeps its
        /// default value.
        /// </summary>
        public QueryRecord(string name, int trackCount, int styleId)
        {
            Name = name;
            TrackCount = trackCount;
            StyleId = styleId;
            Selected = true;
        }

        public string Name { get; set; }

        public int TrackCount { get; set; }

        public int StyleId { get; set; }

        public bool Selected { get; set; }
    }
}
