/*
 * Describes one track file and its metadata. Equality and hashing rest on FileName alone, so two
 * tracks with the same path match in sets and dictionaries whatever their other fields hold.
 */
using System;
using System.IO;

namespace Torrino.Shared.Downloader
{
    public class TrackInfo
    {
        public TrackInfo()
        {
        }
        
        /// <summary>
        /// Turns backslashes into forward slashes, so "rock\a.mp3" becomes "rock/a.mp3". A null
        /// fileName throws.
        /// </summary>
        public TrackInfo(string fileName, long fileSize, string md5)
        {
            CreationTime = DateTime.MinValue;
            FileName = fileName.Replace('\\', '/');
            Length = fileSize;
            Md5Sum = md5;
        }

        public string Artist { get; set; }
        public string Title { get; set; }
        public string FileName { get; set; }
        public long Length { get; set; }
        public string Md5Sum { get; set; }
        public int PlaylistId { get; set; }
        public int StyleId { get; set; }
        public int BaseMediaType { get; set; }
        public bool HasArtwork { get; set; }

        public DateTime CreationTime { get; set; }

        public string ShortName => Path.GetFileName(FileName);

        /// <summary>
        /// Unlike the three-argument constructor, this keeps the name exactly as given, without
        /// changing any slashes.
        /// </summary>
        public TrackInfo(string fileName, long fileSize)
        {
            CreationTime = DateTime.MinValue;
            FileName = fileName;
            Length = fileSize;
        }

        protected bool Equals(TrackInfo other)
        {
            return FileName == other.FileName;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requires the exact same runtime type, so an instance of a derived type never equals
            // a base instance.
            if (obj.GetType() != GetType()) return false;
            return Equals((TrackInfo) obj);
        }

        public override int GetHashCode()
        {
            // FileName must be set before hashing, or this throws.
            return FileName.GetHashCode();
        }

        public override string ToString()
        {
            return ShortName;
        }
    }
}
