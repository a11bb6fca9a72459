/*
 * Declares a key-value configuration contract that reads from and writes to a file, where Get
 * takes a backup value, plus a Full or Basic format choice for download settings.
 */
using DirectShowLib;
using Torrino.Shared.Logging;
using Torrino.Shared.Player;
using System.IO.Ports;
using System.Xml.Serialization;

namespace Torrino.Shared.Configuration
{
    public enum DownloadSettingsFormat
    {
        Full,
        Basic
    }

    public interface IConfiguration
    {
        void Read(string file);
        void Write(string file);
        object Get(string key, object backup);
        void Set(string key, string item);
        void Add(string key, string value);
        string ToString();
    }
}
