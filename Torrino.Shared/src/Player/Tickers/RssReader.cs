/*
 * Downloads an RSS document from an http or https address, turns each item of the channel element
 * under rss into a "title: description" line, and hands the lines out one at a time for a ticker.
 * The constructor stores the channel settings and starts the first load, either inline or on a
 * background thread. Next waits for any such thread and advances a cursor. Once the cursor runs
 * past the end, Next reloads the feed inline with shuffling on and starts again from the first
 * line. ItemFeeds, Title and FeedReady are written by the loading code and read by callers, and
 * load errors only reach the log.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Xml;
using Torrino.Shared.Logging;
using Torrino.Shared.Utilities;
namespace Torrino.Shared.Player.Tickers
{
    public class RssReader
    {
        bool _rssAppend;
        bool _rssRandom;
        string _rssUrl;
        readonly int _channelIndex;

        public bool FeedReady { get; private set; }

        public List<string> ItemFeeds = new List<string>();

        public string Title { get; private set; }

        Thread readProcess;

        /// <summary>
        /// Cursor into ItemFeeds; it starts at -1 so the first Next call lands on index 0.
        /// </summary>
        int _itemIndex = -1;

        public RssReader(int channelIndex, string name, string url, bool append, bool async, bool shuffle)
        {
            this._rssUrl = url;
            this.Title = name;
            this._rssAppend = append;
            this._rssRandom = shuffle;
            this._channelIndex = channelIndex;

            Read(url, append, async, shuffle);
        }

        public string Next
        {
            get
            {
                
                try
                {
                    string s = "";

                    // Blocks until an asynchronous load started by Read has finished, so the count
                    // and list read below come from a completed load.
                    readProcess?.Join();

                    _itemIndex += 1;

                    if ((_itemIndex) >= ItemFeeds.Count || ItemFeeds.Count < 0)
                    {
                        Read(_rssUrl, false, false, true);
                        _itemIndex = 0;
                    }
                    
                    // The index is still checked because the reload may leave the list empty, in
                    // which case an empty string is returned.
                    if (_itemIndex >= 0 && _itemIndex < ItemFeeds.Count)
                    {
                        s = this.ItemFeeds[_itemIndex];
                    }

                    return s;

                }
                catch (Exception exception)
                {
                    LogWriter.WriteLine(_channelIndex,
                        "RssReader Title: " + exception.Message,
                        LogMode.Error, SourceThread.Ticker);
                    return string.Empty;
                }
            }
        }

        public void Clear()
        {
            lock (this)
            {
                // Replaces the list rather than emptying it, so a caller still holding the old
                // list keeps its lines.
                this.ItemFeeds = new List<string>();
            }
        }

        void ReadRssFeed()
        {
            XmlTextReader reader = null;
            try
            {
                // FeedReady stays false for the whole load and is set again only in finally, from
                // whether the list holds any line.
                FeedReady = false;

                // Only addresses starting with http in any letter case, so https too, are fetched.
                // Anything else returns early, and finally then sets FeedReady from the list as it
                // stands.
                if (!_rssUrl.ToLower().StartsWith("http", StringComparison.Ordinal))
                {
                    return;
                }

                if (string.IsNullOrEmpty(_rssUrl))
                {
                    return;
                }

                XmlNode rssNode = null;
                XmlNode channelNode = null;

                if (!_rssAppend)
                {
                    this.ItemFeeds = new List<string>();
                }

                //Syndicated Feed
                reader = new XmlTextReader(_rssUrl);
                // Any DTD in the downloaded document is ignored rather than processed.
                reader.DtdProcessing = DtdProcessing.Ignore;
                XmlDocument doc = new XmlDocument();
                doc.Load(reader);
                // Lines from this load go into a fresh list, so each successful parse replaces
                // whatever the list held.
                ItemFeeds = new List<string>();

                //Gets the "rss"
                for (int i = 0; i < doc.ChildNodes.Count; i++)
                {
                    if (doc.ChildNodes[i].Name == "rss")
                    {
                        rssNode = doc.ChildNodes[i];
                    }
                }

                //Gets the "channel"
                if (rssNode != null)
                {
                    for (int i = 0; i < rssNode.ChildNodes.Count; i++)
                    {
                        if (rssNode.ChildNodes[i].Name == "channel")
                        {
                            channelNode = rssNode.ChildNodes[i];
                            // When several channel elements exist, the last one wins, and Title
                            // becomes null if that channel has no title element.
                            this.Title = channelNode["title"]?.InnerText;
                        }
                    }
                }

                //Store the items
                if (channelNode != null)
                {
                    for (int i = 0; i < channelNode.ChildNodes.Count; i ++)
                    {
                        if (channelNode.ChildNodes[i].Name == "item")
                        {
                            XmlNode itemNode = channelNode.ChildNodes[i];
                            // A missing title or description adds nothing to the line: an item
                            // with only the title News yields "News: ".
                            ItemFeeds.Add(itemNode["title"]?.InnerText + ": " + itemNode["description"]?.InnerText);
                        }
                    }
                }

                reader.Close();

                //Randomise
                if (_rssRandom)
                {
                    // Shuffles the whole list, using its full count.
                    ItemFeeds = ListManipulation.Randomise(ItemFeeds, ItemFeeds.Count);
                }
            }
            catch (Exception exception)
            {
                LogWriter.WriteLine(_channelIndex,"RssReader ReadRssFeed: " + exception.Message,
                    LogMode.Error, SourceThread.Ticker);
            }
            finally
            {
                reader?.Close();

                if (ItemFeeds == null)
                {
                    FeedReady = false;
                }
                else if (ItemFeeds.Count < 1)
                {
                    FeedReady = false;
                }
                else
                {
                    FeedReady = true;
                }
            }
        }

        /// <summary>
        /// Stores the address and flags in fields, which is where ReadRssFeed reads them, then
        /// loads either inline or on a new named thread. An earlier load thread that is still
        /// running is aborted before the new one starts. Errors while starting the load are logged,
        /// not thrown.
        /// </summary>
        public void Read(string url, bool append, bool async, bool shuffle)
        {
            try
            {
                _rssUrl = url;
                _rssAppend = append;
                _rssRandom = shuffle;

                if (async)
                {
                    readProcess?.Abort();
                    readProcess = new Thread(ReadRssFeed) { Name = "RSSReader: " + url };
                    readProcess.Start();
                    Thread.Sleep(0);
                }
                else
                {
                    ReadRssFeed();
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(_channelIndex, "RssReader Read: " + ex.Message, LogMode.Error, SourceThread.Ticker);
            }
        }
    }
}
