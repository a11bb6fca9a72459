/*
 * Serves one accepted socket connection by reading HTTP request lines and headers in a loop. Each
 * request either upgrades the connection to a WebSocket for the requested channel, runs a remote
 * player command through App.PlayerEventHandler, or sends a static file from the application
 * folder. HttpProcess owns the loop and always ends in Disconnect, which closes the streams and
 * socket and decrements the shared connection counter. Responses go out as HTTP/1.0 with
 * Connection: close. Headers are written through the StreamWriter and bodies straight to the
 * NetworkStream, so the writer is flushed before raw bytes follow.
 */
using System;
using System.Collections;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Torrino.Shared.Common;
using Torrino.Shared.Logging;
using Torrino.Shared.Server;

namespace Torrino.Shared.Player.Remote.Server
{
    public class HttpProcessor : IDisposable
    {
        /// <summary>
        /// Count of processors currently inside HttpProcess, shared by all instances; ParseRequest
        /// refuses new requests once it exceeds 100.
        /// </summary>
        private static int _threads;
        private readonly Socket _socket;
        private NetworkStream _ns;
        private StreamReader _sr;
        private StreamWriter _sw;
        /// <summary>
        /// Request target taken from the request line; WriteResponse trims its query string and may
        /// rewrite it to /index.html.
        /// </summary>
        private string _url;
        private string _protocol;
        /// <summary>
        /// Header names map to values as read; Hashtable keys are case-sensitive here, so lookups
        /// such as Upgrade and Content-Length match only that exact spelling.
        /// </summary>
        private Hashtable _headers;
        private string _request;
        private readonly string _authorization;
        /// <summary>
        /// Starts as path combined with appDirectory and is switched to the root path when the URL
        /// begins with one of the routes; it keeps that value for later requests on the same
        /// connection.
        /// </summary>
        private string _applicationPath;
        private readonly string _httpVersion;
        /// <summary>
        /// Body text read after the headers when Content-Length is present; it keeps its value
        /// until a later request with Content-Length replaces it.
        /// </summary>
        private string _body;
        private readonly string[] _routes;
        private readonly string _rootPath;
        private HttpRequest _httpRequest;
        private int _channelIndex;
        /// <summary>
        /// Used in every header block written; it stays text/plain until a static file sets it from
        /// the extension.
        /// </summary>
        private string _contentType = "text/plain";
        /// <summary>
        /// Copy buffer for response bodies, so bodies are sent in chunks of at most 4096 bytes.
        /// </summary>
        private byte[] _bytes = new byte[4096];

        private WebSocket _webSocket;

        /// <summary>
        /// Only stores the connection settings; nothing is read from the socket until HttpProcess
        /// runs.
        /// </summary>
        public HttpProcessor(Socket socket, string authorization, string path, string appDirectory, string[] routes, string httpVersion)
        {
            _socket = socket;
            _authorization = authorization;
            _rootPath = path;
            _routes = routes;
            _headers = new Hashtable();
            _applicationPath = Path.Combine(path, appDirectory);
            _httpVersion = httpVersion;

            // Makes the version prefix begin with a slash, e.g. v2 becomes /v2, because
            // HttpRequest.Parse cuts exactly its length off the URL path.
            if (!_httpVersion.StartsWith("/")) { _httpVersion = "/" + _httpVersion; }
        }

        /// <summary>
        /// Runs Disconnect before the managed cleanup, so any WebSocket is disconnected and the
        /// socket shut down first.
        /// </summary>
        public void Dispose()
        {
            Disconnect();
           
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the managed path does work: the reader and writer are disposed before the
        /// NetworkStream they wrap, then the socket is closed and the header table and buffer are
        /// dropped.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
            {
                return;
            }

            _sr?.Dispose();
            _sw?.Dispose();
            _ns?.Dispose();
            _socket?.Close();

            _headers = null;
            _bytes = null;
        }

        /// <summary>
        /// Entry point for one connection. It counts itself in _threads and wraps the socket in a
        /// reader and writer that share one NetworkStream. It then handles requests until
        /// ParseRequest returns false. ThreadAbortException is swallowed, so an aborted thread
        /// still reaches Disconnect.
        /// </summary>
        public void HttpProcess()
        {
            try
            {
                Interlocked.Increment(ref _threads);

                _ns = new NetworkStream(_socket, FileAccess.ReadWrite);
                _sr = new StreamReader(_ns);
                _sw = new StreamWriter(_ns);

                // Each pass handles one request; a bad header block skips to the next request line
                // rather than ending the loop.
                while (ParseRequest())
                {
                    if (ReadHeaders() == false)
                        continue;
                   
                    // Only the exact value websocket takes the upgrade path; every other request
                    // falls through to WriteResponse.
                    if (_headers["Upgrade"] != null && _headers["Upgrade"].Equals("websocket"))
                    {
                        _httpRequest = new HttpRequest(_httpVersion);

                        // The upgrade URL must carry the same query authorisation as a command
                        // URL, and its zone segment chooses the channel the socket is bound to.
                        if (!_httpRequest.Parse(_url, _authorization, _body))
                        {
                            LogWriter.WriteLine("Ws Client failed to parse, request invalid.", LogMode.Verbose, SourceThread.RemoteServer);
                            break;
                        }

                        _channelIndex = _httpRequest.Command.ChNo;
                        _webSocket = new WebSocket(_channelIndex, _socket);

                        // Returning here still runs the finally block, so the connection is torn
                        // down.
                        if (_webSocket.Handshake(_sw, _headers) == false)
                        {
                            LogWriter.WriteLine("WsProcessor Handshake failed, closing.", LogMode.Error, SourceThread.RemoteServer);
                            return;
                        }

                        // After Connect returns, the loop goes on reading request lines from the
                        // same stream.
                        _webSocket.Connect();  
                    }                        
                    else
                        WriteResponse();            
                }
            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                // Any unexpected error ends the connection: the message is logged and the finally
                // block tears everything down.
                LogWriter.WriteLine("HttpProcessor " + ex.Message + ", Closing Socket.", LogMode.Error, SourceThread.RemoteServer);
            }
            finally
            {
                Disconnect();
            }
        }

        /// <summary>
        /// Each close step has its own empty catch. A failure in one, such as Shutdown on a socket
        /// that is no longer connected, still lets the later steps and the counter decrement run.
        /// </summary>
        private void Disconnect()
        {
            try
            {
                try { _webSocket?.Disconnect(); } catch { }
                try { _ns?.Close(); } catch { }
                try { _socket?.Shutdown(SocketShutdown.Both); } catch { }
                Interlocked.Decrement(ref _threads);
                Dispose(true);
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine("HttpProcessor Disconnect() " + ex.Message, LogMode.Error, SourceThread.RemoteServer);
            }
        }

        /// <summary>
        /// Reads and checks a request line of the form METHOD URL PROTOCOL and stores the URL and
        /// protocol. A false result ends the connection loop, sometimes after an error response.
        /// </summary>
        private bool ParseRequest()
        {
            try
            {
                // Load check against the shared counter: with more than 100 active processors the
                // client gets 502 and the connection closes.
                if (_threads > 100)
                {
                    WriteResult(502, "Server temporarily overloaded");

                    return false;
                }

                try
                {
                    _request = null;
                    // The field is reset first, so a read that throws IOException leaves null,
                    // which is handled the same as the client closing.
                    _request = _sr.ReadLine();
                }
                catch (IOException) { }

                if (null == _request)
                    return false;

                var parts = _request.Split(' ');

                // Exactly three space-separated parts are needed, e.g. GET /index.html HTTP/1.1; a
                // URL containing a space yields more parts and is rejected.
                if (parts.Length != 3)
                {
                    WriteResult(400, "Bad request");

                    return false;
                }

                _url = parts[1];

                if (!_url.StartsWith("/", StringComparison.Ordinal))
                {
                    WriteResult(400, "Bad URL");

                    return false;
                }

                // Only a leading /../ is caught here; deeper traversal is handled by
                // IsWithinFolder before a file is opened.
                if (_url.StartsWith("/../", StringComparison.Ordinal))
                {
                    WriteResult(400, "Bad URL");

                    return false;
                }

                _protocol = parts[2];

                if (!_protocol.StartsWith("HTTP", StringComparison.Ordinal))
                {
                    WriteResult(400, "Bad protocol: " + _protocol);
                }

                return true;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine("HttpProcessor " + ex.Message, LogMode.Error, SourceThread.RemoteServer);

                return false;
            }
        }

        /// <summary>
        /// Reads header lines up to the blank line, then the body if Content-Length is given.
        /// Returns false on a malformed header, on a read error, or when the stream ends before the
        /// blank line.
        /// </summary>
        private bool ReadHeaders()
        {
            try
            {
                string line;
                string header = null;

                while ((line = _sr.ReadLine()) != null && line != "")
                {
                    // A line starting with whitespace continues the previous header and is
                    // appended to its value unchanged.
                    if (header != null && Char.IsWhiteSpace(line[0]))
                        _headers[header] = _headers[header] + line;
                    else
                    {
                        // Splits at the first colon only, so values that themselves contain colons
                        // stay whole.
                        int separatorPosition = line.IndexOf(":", StringComparison.Ordinal);

                        if (separatorPosition != -1)
                        {
                            header = line.Substring(0, separatorPosition);

                            string value = line.Substring(separatorPosition + 1).Trim();

                            // A repeated header name overwrites the earlier value.
                            _headers[header] = value;
                        }
                        else
                        {
                            WriteResult(400, "Bad header: " + line);

                            return false;
                        }
                    }
                }

                if (_headers.ContainsKey("Content-Length"))
                {
                    // A non-numeric length throws and is caught below, so the whole header block
                    // fails.
                    int contentLength = Convert.ToInt32(_headers["Content-Length"]);
                    using (var bytes = new MemoryStream())
                    {
                        for (int i = 0; i < contentLength; ++i)
                        {
                            // Read returns characters decoded by the reader, not raw bytes, and
                            // each is cut to one byte; the loop stops early at end of stream.
                            int value = _sr.Read();
                            if (value == -1)
                                break;
                            bytes.WriteByte((byte)value);
                        }

                        // Decoding as ASCII turns any byte above 127 into a question mark.
                        _body = System.Text.Encoding.ASCII.GetString(bytes.ToArray());
                    }
                }

                // line is null only when the stream ended before the blank line.
                return line != null;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine("ReadHeaders " + ex.Message, LogMode.Error, SourceThread.RemoteServer);

                return false;
            }
        }

        /// <summary>
        /// Routes a non-upgrade request. A URL ending in test answers 200, /v1/remote/ and
        /// /v2/remote/ paths run a player command, and anything else is served as a file.
        /// </summary>
        private void WriteResponse()
        {
            try
            {
                // Runs on the full URL, query included, before any authorisation, so e.g.
                // /foo/Test or /x?a=test both get 200.
                if (_url.ToLower().EndsWith("test", StringComparison.Ordinal))
                {
                    WriteResult(200, "OK");

                    return;
                }

                if (_url.ToLower().StartsWith("/v2/remote/", StringComparison.Ordinal) | _url.ToLower().StartsWith("/v1/remote/", StringComparison.Ordinal))
                {
                    var request = new HttpRequest(_httpVersion);

                    if (!request.Parse(_url, _authorization, _body))
                    {
                        WriteForbidden("Failed to parse request.");

                        return;
                    }

                    var returnString = "";
                    bool commandSuccessful = false;

                    // The single parsed command goes to the player event handler. The request
                    // succeeds if any returned message reports CommandExecuted, and the non-empty
                    // values of those messages are concatenated into the response body.
                    var msgs = App.PlayerEventHandler.Parse(new System.Collections.Generic.List<PlayerCommand> { request.Command });
                    foreach (var msg in msgs)
                    {
                        if (msg.Code == PlayerMessages.CommandExecuted )
                        {
                            commandSuccessful = true;
                            if (!string.IsNullOrEmpty(msg.Value))
                            {
                                returnString += msg.Value;
                            }
                        }
                    }

                    if (!commandSuccessful)
                    {
                        WriteForbidden("Failed to parse command.");

                        return;
                    }

                    WriteResponseString(returnString);

                    return;
                }

                // A URL starting with a slash plus one of the routes is served from the root path
                // instead of the app directory; only the URL is lowercased, so routes must be
                // given in lowercase to match.
                foreach (var candidateRoot in _routes)
                {
                    if (!_url.ToLower().StartsWith("/" + candidateRoot)) continue;
                    _applicationPath = _rootPath;
                    break;
                }

                // The query is dropped so the file lookup uses only the path.
                var queryStart = _url.IndexOf("?", StringComparison.Ordinal);
                if (queryStart != -1)
                {
                    _url = _url.Substring(0, queryStart);
                }

                if (_url == "/")
                {
                    LogWriter.WriteLine("Redirecting to index.html", LogMode.Verbose, SourceThread.HttpRequest);
                    _url = "/index.html";
                }

                // Empty path segments are refused before the path is combined.
                if (_url.Contains("//"))
                {
                    WriteForbidden("Malformed url " + _url);

                    return;
                }

                // The leading slash is removed because Path.Combine would otherwise treat the URL
                // as rooted and discard the application path.
                var file = Path.Combine(_applicationPath, _url.Substring(1));

                // Resolves .. segments, so e.g. /a/../../x.txt lands outside the folder and gets
                // 404 instead of being read.
                if (!IsWithinFolder(_applicationPath, file))
                {
                    WriteNotFound();

                    return;
                }

                if (!File.Exists(file))
                {
                    WriteNotFound();

                    return;
                }

                var ext = Path.GetExtension(file);

                // An unknown extension falls back to application/octet-stream; _contentType stays
                // set for the headers written next.
                _contentType = HttpHelper.MimeTypes.TryGetValue(ext, out _contentType) ? _contentType : "application/octet-stream";

                LogWriter.WriteLine("http sending : " + file, LogMode.Verbose, SourceThread.RemoteServer);

                // The whole file is loaded into memory before sending.
                var content = File.ReadAllBytes(file);

                WriteResponseBytes(content);
            }
            catch (FileNotFoundException) { WriteNotFound(); }
            catch (DirectoryNotFoundException) { WriteForbidden("Directory not found exception."); }
            catch (Exception ex)
            {
                LogWriter.WriteLine("WriteResponse " + ex.Message, LogMode.Error, SourceThread.RemoteServer);

                return;
            }
        }

        /// <summary>
        /// Compares fully resolved paths case-insensitively. The base gets a trailing separator, so
        /// a sibling folder such as app2 does not pass as inside app.
        /// </summary>
        private static bool IsWithinFolder(string baseFolder, string file)
        {
            // A null or empty base means the current directory.
            var basePath = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder);
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
            {
                basePath += Path.DirectorySeparatorChar;
            }

            var fullPath = Path.GetFullPath(file);

            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Sends the status line and headers with the exact byte count, then copies the body to the
        /// NetworkStream in chunks of up to _bytes.Length.
        /// </summary>
        private void WriteResponseBytes(byte[] response)
        {
            MemoryStream ms = null;

            try
            {
                ms = new MemoryStream(response) {Position = 0};

                long bytesToSend = ms.Length;

                WriteSuccess(ms.Length);

                // ms is cleared once the BufferedStream owns it, so the finally block does not
                // dispose it a second time.
                using (var bs = new BufferedStream(ms))
                {
                    ms = null;

                    int bytesRead;
                    // Each read is capped by the bytes still owed, e.g. a 10000-byte file goes out
                    // as 4096, 4096 and 1808.
                    while (bytesToSend > 0 && (bytesRead = bs.Read(_bytes, 0, (int)Math.Min(bytesToSend, _bytes.Length))) != 0)
                    {
                        _ns.Write(_bytes, 0, bytesRead);
                        bytesToSend -= bytesRead;
                    }
                    _ns.Flush();
                }
            }
           catch(Exception ex)
            {
                LogWriter.WriteLine("WriteResponseBytes " + ex.Message, LogMode.Error, SourceThread.RemoteServer);
            }
            finally
            {
                ms?.Dispose();
            }
        }

        /// <summary>
        /// Uses the same chunked send as WriteResponseBytes for the UTF-8 encoded command result,
        /// so the length header counts bytes, not characters.
        /// </summary>
        private void WriteResponseString(string response)
        {
            MemoryStream ms = null;

            try
            {
                ms = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(response)) {Position = 0};

                long bytesToSend = ms.Length;

                WriteSuccess(ms.Length);

                using (var bs = new BufferedStream(ms))
                {
                    ms = null;

                    int bytesRead;
                    while (bytesToSend > 0 && (bytesRead = bs.Read(_bytes, 0, (int)Math.Min(bytesToSend, _bytes.Length))) != 0)
                    {
                        _ns.Write(_bytes, 0, bytesRead);
                        bytesToSend -= bytesRead;
                    }
                    _ns.Flush();
                }                
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine("WriteResponseString " + ex.Message, LogMode.Error, SourceThread.RemoteServer);
            }
            finally
            {
                ms?.Dispose();
            }
        }

        private void WriteSuccess(long length)
        {
            WriteResult(200, "OK", length);
        }

        private void WriteNotFound()
        {
            WriteResult(404, "Resource not found");
        }

        private void WriteForbidden(string message)
        {
            WriteResult(403, "Forbidden: " + message);
        }

        /// <summary>
        /// Sends a short HTML body naming the status; its declared length is the string length,
        /// which equals the bytes written only while the message is ASCII.
        /// </summary>
        private void WriteResult(int status, string message)
        {
            try
            {
                var response = "<h1>HTTP/1.0 " + status + " " + message + "</h1>";

                WriteResult(status, message, response.Length);

                _sw.Write(response);
                _sw.Flush();
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine("WriteError " + ex.Message, LogMode.Error, SourceThread.RemoteServer);
            }
        }

        /// <summary>
        /// Writes the status line and headers for every response, always as HTTP/1.0 with
        /// permissive CORS and Connection: close, then the blank line. The flush makes the headers
        /// reach the stream before any raw body bytes are written.
        /// </summary>
        private void WriteResult(int status, string message, long length)
        {
            try
            {
                _sw.Write("HTTP/1.0 " + status + " " + message + "\r\n");

                _sw.Write("Access-Control-Allow-Origin: *\r\n");
                _sw.Write("Access-Control-Allow-Credentials: false\r\n");
                _sw.Write("Access-Control-Allow-Methods: POST, GET, OPTIONS, DELETE\r\n");
                _sw.Write("Access-Control-Max-Age: 3600\r\n");
                _sw.Write("Access-Control-Allow-Headers: Content-Type, Accept, X-Requested-With, remember-me\r\n");
                _sw.Write("Content-Type: " + _contentType + "\r\n");
                _sw.Write("Content-Length: " + length + "\r\n");
                _sw.Write("Connection: close\r\n");
                _sw.Write("\r\n");
                _sw.Flush();
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine("WriteResult " + ex.Message, LogMode.Error, SourceThread.RemoteServer);
            }
        }
    }
}
