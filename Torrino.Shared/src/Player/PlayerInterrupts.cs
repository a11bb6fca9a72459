/*
 * Holds a channel's interrupt table, loaded from a data source by Load, and looks entries up by
 * interrupt name or asset id, ignoring case. Until Load succeeds the table is null: Count reports
 * 0 and FindAsset returns null, while Find has no null check and needs Load to have run first.
 */
using System.Collections.Generic;
using Torrino.Shared.Database;
using Torrino.Shared.Logging;
using System;

namespace Torrino.Shared.Player
{
    public class PlayerInterrupts
    {
        public bool ReadInterrupt;
        public PlayerInterrupts(int channelIndex, string rootPath)
        {
            RootPath = rootPath;
            ChannelIndex = channelIndex;
        }
        public string RootPath { set; get; }
        public int ChannelIndex { set; get; }

        public bool InterruptPlaying { set; get; }
        public int Count
        {
            get
            {
                return InterruptTable == null ? 0 : InterruptTable.Count;
            }
        }
        public List<InterruptItem> InterruptTable { set; get; }
        public PlayItem PlayingInterrupt { set; get; }
        /// <summary>
        /// Returns the first entry whose Interrupt matches ignoring case, or null when none does.
        /// </summary>
        public InterruptItem Find(string interrupt)
        {
            foreach (var t in InterruptTable)
            {
                if (t.Interrupt.ToLower() == interrupt.ToLower())
                {
                    return t;
                }
            }
            return null;
        }
        public InterruptItem FindAsset(string filename)
        {
            if (InterruptTable != null)
            {
                foreach (var t in InterruptTable)
                {
                    if (t.AssetId.ToLower() == filename.ToLower())
                    {
                        return t;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// A failed load is logged and leaves the previous table, possibly null, in place.
        /// </summary>
        public void Load(IDataSource database)
        {
            try
            {
                InterruptTable = database.LoadInterrupts();
            }
            catch (Exception exception)
            {
                LogWriter.WriteLine(ChannelIndex, "Load() " + exception.Message, LogMode.Error, SourceThread.Player);
            }
        }
    }
}
