/*
 * Empty marker exception; its type alone identifies the condition to handlers.
 */
using System;

namespace Torrino.Shared.Downloader
{
    public class PlayerNotReadyException : Exception
    {
        public PlayerNotReadyException()
        {
        }
    }
}
