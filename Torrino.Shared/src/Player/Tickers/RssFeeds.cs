/*
 * Keeps the list of ticker feeds for one channel and steps through them. Read starts a background
 * thread that asks the web API for the channel's live tickers and rebuilds Feeds, turning type 1
 * tickers into fixed user text and type 2 tickers into RSS feeds read from a URL. Next moves Index
 * to the following feed and returns that feed's next text, and running past the end empties the
 * list and starts a new download. Title and TickerId describe the feed at Index, and LoadDefaults
 * replaces the list with a single feed.
 */
using Torrino.Shared.Logging;
using Torrino.Shared.Web;
using Torrino.Shared.Web.Api;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Torrino.Shared.Player.Tickers
{
    public class RssFeed
    {
        public RssFeed()
        {
        }
        /// <summary>
        /// Feed whose text comes from the RSS source at rssUrl through its RssReader.
        /// </summary>
        public RssFeed(int channelIndex, string rssId, string rssName, string rssUrl, bool rssEnabled, RssType rssType)
        {
            Name = rssName;
            Url = rssUrl;
            Enabled = rssEnabled;
            FeedType = rssType;
            TickerId = rssId;
            TextReader = new RssReader(channelIndex, rssName, rssUrl, false, false, true);
        }

        /// <summary>
        /// Feed of fixed text: FeedType is always User, and each userText entry is added to the
        /// reader's ItemFeeds.
        /// </summary>
        public RssFeed(int channelIndex, string rssId, string rssName, string rssUrl, bool rssEnabled, params string[] userText)
        {
            Name = rssName;
            Url = rssUrl;
            Enabled = rssEnabled;
            FeedType = RssType.User;
            TickerId = rssId;

            TextReader = new RssReader(channelIndex, rssName, rssUrl, false, false, true);
            TextReader.ItemFeeds.AddRange(userText.ToArray());
        }

        public string Name { get; set; }
        public string Url { get; set; }
        public string TickerId { get; set; }
        public bool Enabled { get; set; }
        public RssType FeedType { get; set; }
        public RssReader TextReader { get; set; }
    }

    public class RssFeeds
    {
        readonly int _channelIndex;
        readonly WebApiClientConnectionSettings _settings;

        readonly string _licenceKey;
        /// <summary>
        /// -1 means no feed is selected, and Title and TickerId then return empty strings.
        /// </summary>
        public int Index { get; set; } = -1;
        public List<RssFeed> Feeds { get; private set; } = new List<RssFeed>();

        private int _channelId;

        /// <summary>
        /// Read starts the download on another thread, so Feeds is normally still empty when the
        /// constructor returns.
        /// </summary>
        public RssFeeds(int channelIndex, int channelId, WebApiClientConnectionSettings settings, string licenceKey)
        {
            _channelIndex = channelIndex;
            _settings = settings;
            _licenceKey = licenceKey;
            _channelId = channelId;
            Read();
        }
        public string Title
        {
            get
            {
                try
                {
                    // Index is -1 before the first Next and after a wrap, so empty text is
                    // returned then.
                    if (Index < 0 || Index >= Feeds.Count)
                    {
                        return string.Empty;
                    }

                    if (Feeds[Index].Name != null)
                    {
                        return Feeds[Index].Name;
                    }

                    return string.Empty;
                }
                catch (Exception ex)
                {
                    LogWriter.WriteLine(_channelIndex, "RssFeeds Title: " + ex.Message, LogMode.Error, SourceThread.Ticker);
                    return string.Empty;

                }
            }
        }
        public string TickerId
        {
            get
            {
                if (Index < 0 || Index >= Feeds.Count)
                {
                    return string.Empty;
                }
                else if (Feeds[Index].TickerId != null)
                {
                    return Feeds[Index].TickerId;
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Moves to the next feed. Going past the end starts a new download and resets Index to -1,
        /// and an empty string is returned for that call.
        /// </summary>
        public string Next
        {
            get
            {
                if (Feeds.Count == 0)
                {
                    return string.Empty;
                }
                else
                {
                    // From -1 the first call lands on 0. After a wrap, Count stays 0 until the
                    // download thread fills the list, so calls keep returning empty until then.
                    Index++;
                    if (Index <= -1 || Index >= Feeds.Count)
                    {
                        Feeds = new List<RssFeed>();
                        Index = -1;
                        Read();
                        return string.Empty;
                    }

                    // Both feed types read text the same way, through their RssReader. Any other
                    // type returns empty.
                    switch (Feeds[Index].FeedType)
                    {
                        case RssType.Rss:
                            return Feeds[Index].TextReader.Next;
                        case RssType.User:
                            return Feeds[Index].TextReader.Next;
                    }
                }
                return string.Empty;
            }
        }

        public int ChannelId { get => _channelId; set => _channelId = value; }

        /// <summary>
        /// Returns the feed itself, without reading text and without reloading. After the last
        /// feed, Index becomes -1, indexing with it throws and the catch returns null, and the next
        /// call returns the first feed again. An empty list also gives null.
        /// </summary>
        public RssFeed RequestNext()
        {
            try
            {
                if (Feeds.Count == 0)
                {
                    return null;
                }

                Index++;
                if (Index >= Feeds.Count)
                {
                    Index = -1;
                }

                return Feeds[Index];
            }
            catch
            {
                return null;
            }
        }

        Thread readProcess;
        /// <summary>
        /// True while a download runs. It is set in Read and cleared in LoadOnline's finally, so
        /// Read calls during a download are ignored.
        /// </summary>
        bool _loadingOnline = false;
        public void Read()
        {
            try
            {
                if (_loadingOnline) return;
                _loadingOnline = true;

                readProcess?.Abort();

                readProcess = new Thread(LoadOnline) { Name = "Feeds: " + _channelId.ToString() };
                readProcess.Start();
                Thread.Sleep(0);
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(_channelIndex, "Read Feeds: " + ex.Message, LogMode.Error, SourceThread.Ticker);
            }
        }

        void LoadOnline()
        {
            try
            {
                // The list is replaced at once, so readers see an empty list while the request
                // runs. If the request fails or returns null, the list stays empty.
                Feeds = new List<RssFeed>();

                PlayerClient apiClient = new PlayerClient(_settings.Clone(), SourceThread.Player);

                List<Ticker> tickers = apiClient.GetLiveTickers(_licenceKey, this._channelId, DateTime.UtcNow);

                if (tickers == null)
                {
                    return;
                }

                foreach (Ticker ticker in tickers)
                {
                    // Type 1: Text is used both as the feed URL and as its single item of fixed
                    // text.
                    if (ticker.TypeId == 1)
                    {
                        Feeds.Add(new RssFeed(_channelIndex, ticker.TickerId.ToString(),ticker.Title, ticker.Text, true, ticker.Text));
                    }
                    else if (ticker.TypeId == 2)
                    {
                        // Type 2: Text is the RSS URL. Tickers of any other type are skipped.
                        Feeds.Add(new RssFeed(_channelIndex, ticker.TickerId.ToString(), ticker.Title, ticker.Text, true, RssType.Rss));
                    }
                }

                Index = -1;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(_channelIndex, "Downloading Tickers: " + ex.Message, LogMode.Error, SourceThread.Ticker);
            }
            finally
            {
                _loadingOnline = false;

            }
        }
        /// <summary>
        /// Replaces all feeds with one feed named "Network" with id "0". Both calls pass a string
        /// as the last argument, so both build User feeds. A message starting with "http" in any
        /// case is kept as the URL with one empty text item, and any other message becomes the
        /// text.
        /// </summary>
        public void LoadDefaults(int channelIndex, string defaultMessage)
        {
            Feeds.Clear();

            if (defaultMessage.ToLower().StartsWith("http"))
            {
                Feeds.Add(new RssFeed(channelIndex, "0", "Network", defaultMessage, true, string.Empty));
            }
            else
            {
                Feeds.Add(new RssFeed(channelIndex, "0", "Network", string.Empty, true, defaultMessage));
            }

        }
    }
}
