/*
 * Data contract pairing a file's hash and size with its raw bytes, serialized in order 1 to 3.
 * Size is stored as given and is never checked against the length of Data. The default constructor
 * leaves Data null.
 */
using System.Runtime.Serialization;

namespace Torrino.Shared.Downloader
{
    [DataContract(Name="DownloadFileInfo")]
    public class DownloadFileInfo
    {
        public DownloadFileInfo()
        {
            Hash = string.Empty;
            Size = 0;
            Data = null;
        }
        public DownloadFileInfo(string hash, long size, byte[] data)
        {
            Hash = hash;
            Size = size;
            Data = data;
        }

        [DataMember(Name="Hash", Order=1)]
        public string Hash { get; set; }

        [DataMember(Name="Size", Order=2)]
        public long Size { get; set; }

        [DataMember(Name="Data", Order=3)]
        public byte[] Data { get; set; }
    }
}
