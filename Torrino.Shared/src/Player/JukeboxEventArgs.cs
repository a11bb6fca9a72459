/*
 * Event payload that carries one MusicZoneRequest in a public field.
 */
using System;
using Torrino.Shared.Discover;

namespace Torrino.Shared.Player
{
    public class JukeboxEventArgs : EventArgs
    {
        public MusicZoneRequest ZoneRequest;

        public JukeboxEventArgs(MusicZoneRequest request)
        {
            ZoneRequest = request;
        }
    }
}
