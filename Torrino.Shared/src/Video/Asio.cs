using System.Collections.Generic;

namespace Torrino.Shared.Video
{
    /// <summary>
    /// The ASIO devices that BassHelper set up, indexed by ASIO device number; a device that
    /// failed keeps its place with a null Info.
    /// </summary>
    public static class Asio
    {
        public static List<BassAsioProc> SoundCards { get; } = new List<BassAsioProc>();
    }
}
