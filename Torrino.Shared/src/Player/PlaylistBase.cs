/*
 * Holds one playlist's items, its download list, its play and override positions, its selection
 * and repeat or shuffle settings, and its counts and tempo values.
 */
using System.Collections.Generic;
using Torrino.Shared.Common;
using Torrino.Shared.Downloader;

namespace Torrino.Shared.Player
{
    public class PlaylistBase
    {
        public string ShortName { get; set; }

        /// <summary>
        /// Items is not created here and is null until it is assigned.
        /// </summary>
        public List<PlayItem> Items { get; set; }

        /// <summary>
        /// DownloadItems can be set only by this class or by a subclass, and it is also null until
        /// set.
        /// </summary>
        public List<TrackInfo> DownloadItems { get; protected set; }

        public int PlayIndex { get; set; }

        public int OverrideIndex { get; set; }

        public bool DailyPlaylist { get; set; }

       public string RootDirectory { get; set; }

       /// <summary>
       /// ExceptionsList and FavoritesList are null until they are assigned.
       /// </summary>
       public string[] ExceptionsList { get; set; }

       public string[] FavoritesList { get; set; }

       public PlaylistQueryType SelectionType { get; set; }

       public int PlayOrderId { get; set; }

       public int ProfileId { get; set; }

       public int TotalCount { get; set; }

       public int TotalArtists { get; set; }

       public ProfileType ProfileTypeId { get; set; }

       public bool RepeatPlaylist { get; set; }

        public bool ShufflePlaylist { get; set; }

        public int TotalTimeFromPlaylist { get; set; }

        public bool LicenceKeyDisabled { get; set; }

		public int AverageBPM { get; set; }

		/// <summary>
		/// Energy here is a plain integer, not the Energy band class.
		/// </summary>
		public int Energy { get; set; }

	}
}
