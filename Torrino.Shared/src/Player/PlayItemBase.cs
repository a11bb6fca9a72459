/*
 * Core track fields shared by every play item. BaseItem strips any derived type back to these
 * plain fields.
 */
namespace Torrino.Shared.Player
{
    public class PlayItemBase
    {
        public int Index { get; set; }

        public string Title { get; set; }

        public string Artist { get; set; }

        public string FileName { get; set; }

        public string Genre1 { get; set; }

        public int Era { get; set; }

        public int Bpm { get; set; }

        public bool Enabled { get; set; }

        public bool Favorite { get; set; }

        public int BaseMediaType { get; set; }

        public int StyleId { get; set; }

        public string PlayTime24Hrs { get; set; }

        public string EndTime24Hrs { get;set ; }

        public string HasRule { get; set; }

        public int DurationInSeconds { get; set; }

        public long PlayTimeInSeconds { get; set; }

        public double PositionInSeconds { get; set; }

        /// <summary>
        /// Makes a new PlayItemBase even when called on a PlayItem, so derived data is left behind.
        /// PlayTimeInSeconds is not among the copied fields and stays 0. Strings are shared
        /// references, which is harmless because they are immutable.
        /// </summary>
        public PlayItemBase BaseItem()
        {
            return new PlayItemBase()
                   {
                       Index = Index,
                       Title = Title,
                       Artist = Artist,
                       FileName = FileName,
                       Genre1 = Genre1,
                       Era = Era,
                       Bpm = Bpm,
                       Enabled = Enabled,
                       Favorite = Favorite,
                       BaseMediaType = BaseMediaType,
                       StyleId = StyleId,
                       PositionInSeconds = PositionInSeconds,
                       PlayTime24Hrs = PlayTime24Hrs,
                       EndTime24Hrs = EndTime24Hrs,
                       HasRule = HasRule,
                       DurationInSeconds = DurationInSeconds
                   };
        }
    }
}
