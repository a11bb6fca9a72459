/*
 * Starts a headless Chromium with a fresh profile folder and a free remote-debugging port. It
 * polls that port's /json list until a page target exists, then opens a WebSocket to the page.
 * Navigate and Evaluate both go through Send, which numbers each request and reads messages until
 * the reply carrying that number arrives, skipping everything else Chromium sends in between.
 * Calls are synchronous and share one socket and one counter, so they must not overlap. Dispose
 * kills the browser and deletes its profile folder.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace DownloadPlayer.Tests.Support
{
    /// <summary>
    /// Headless Chromium, driven over its DevTools protocol.
    /// </summary>
    public sealed class Browser : IDisposable
    {
        private readonly Process _chromium;
        private readonly ClientWebSocket _socket = new ClientWebSocket();
        /// <summary>
        /// Each instance gets its own profile folder under the temp path, so two browsers never
        /// share state; Dispose removes it.
        /// </summary>
        private readonly string _profile = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "chromium-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Last request id handed out by Send; the first request gets 1.
        /// </summary>
        private int _id;

        public Browser()
        {
            var port = PlayerFolder.FreePort();
            _chromium = Process.Start(new ProcessStartInfo("chromium",
                "--headless --no-sandbox --disable-gpu --disable-quic --no-first-run --disable-background-networking --disable-component-update " +
                "--disable-sync --user-data-dir=" + _profile + " --remote-debugging-port=" + port + " about:blank")
            { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true });
            // Holds the latest /json answer. The wait ends once it lists a target of type page,
            // which the about:blank start argument provides. A WebException means the port is not
            // listening yet and counts as not ready.
            string targets = null;
            PlayerFolder.Wait(() =>
            {
                try
                {
                    using (var client = new WebClient()) targets = client.DownloadString("http://127.0.0.1:" + port + "/json");
                    return targets.Contains("\"page\"");
                }
                catch (WebException)
                {
                    return false;
                }
            }, 30, "Chromium");
            // Connects to the WebSocket URL of the first page target in the last answer the wait
            // read.
            var page = (string)JArray.Parse(targets).First(t => (string)t["type"] == "page")["webSocketDebuggerUrl"];
            _socket.ConnectAsync(new Uri(page), CancellationToken.None).Wait();
        }

        public void Navigate(string url)
        {
            Send("Page.navigate", new JObject { ["url"] = url });
        }

        /// <summary>
        /// The value of a JavaScript expression in the page.
        /// </summary>
        public JToken Evaluate(string expression)
        {
            // With returnByValue set, the reply carries the expression's value itself, nested
            // under result.result.value of the response.
            return Send("Runtime.evaluate", new JObject { ["expression"] = expression, ["returnByValue"] = true })["result"]["result"]["value"];
        }

        private JObject Send(string method, JObject parameters)
        {
            var id = ++_id;
            var request = Encoding.UTF8.GetBytes(new JObject { ["id"] = id, ["method"] = method, ["params"] = parameters }.ToString());
            _socket.SendAsync(new ArraySegment<byte>(request), WebSocketMessageType.Text, true, CancellationToken.None).Wait();
            // The buffer is 1 MiB, reused for every read. A message that spans several frames is
            // joined by the inner loop until EndOfMessage.
            var buffer = new byte[1 << 20];
            while (true)
            {
                var text = new StringBuilder();
                WebSocketReceiveResult result;
                do
                {
                    result = _socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None).Result;
                    text.Append(Encoding.UTF8.GetString(buffer, 0, result.Count));
                } while (!result.EndOfMessage);
                var message = JObject.Parse(text.ToString());
                // Events and replies to other ids are dropped. Only the reply whose id matches
                // this request ends the loop.
                if ((int?)message["id"] == id) return message;
            }
        }

        public void Dispose()
        {
            // Kill throws if the process has already ended. Errors are ignored so that the profile
            // folder is still removed.
            try { _chromium.Kill(); } catch { }
            _chromium.WaitForExit(5000);
            try { System.IO.Directory.Delete(_profile, true); } catch { }
        }
    }
}
