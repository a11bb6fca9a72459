/*
 * Turns a remote URL such as /v2/remote/zone/1/command/X/a?key into a PlayerCommand. The query
 * after the question mark must end with the stored remote token or with the authorisation code the
 * caller passes. The path, once the version prefix is cut off, is read as segments: zone sets the
 * channel, command sets the code, and every segment after the command name becomes an unescaped
 * value.
 */
using System;
using System.Collections.Generic;
using Torrino.Shared.Common;
using Torrino.Shared.Logging;

namespace Torrino.Shared.Player.Remote.Server
{
    public class HttpRequest
    {
        private const int PositionVersion = 0;
        private const int PositionApiKey = 1;

        private readonly string _httpVersion;

        public PlayerCommand Command { get; set; }
        public string FileName { get; set; }
        public string FullUrl { get; set; }
        public string Request { get; set; }

        public HttpRequest(string httpVersion)
        {
            _httpVersion = httpVersion;
        }

        /// <summary>
        /// Returns false when the URL has no query, when the key fails, or when a segment can't be
        /// converted; Command is assigned only after authorisation passes, and exceptions are
        /// logged and reported as false.
        /// </summary>
        public bool Parse(string url, string validCode, string data)
        {
            try
            {
                bool isToken = false;
                FullUrl = url;

                // ignore garbage
                if (!url.Contains("?"))
                {
                    return false;
                }

                // RemoveEmptyEntries means a URL ending in a bare question mark leaves one
                // element, so reading index 1 throws and the outer catch returns false.
                var arrQuery = url.Split('?'.ToString().ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

                var tokenKey = arrQuery[1];

                string token = null;
                try
                {
                    token = Security.Remote.Token();
                }
                catch (System.Security.Cryptography.CryptographicException)
                {
                    // Without its key the token can't be read; only the authorisation code is accepted.
                }

                // Only the end of the query is compared, so any text before the token or code is
                // accepted.
                if (token != null && tokenKey.EndsWith(token, StringComparison.Ordinal))
                {
                    isToken = true;
                }

                // check for valid authorisation
                if (!isToken)
                {
                    if (!tokenKey.EndsWith(validCode, StringComparison.Ordinal))
                    {
                        return false;
                    }
                }

                // remove the version
                arrQuery[0] = arrQuery[0].Substring(_httpVersion.Length);

                // Example: with version /v2, the path /v2/remote/zone/3/command/X/a%20b becomes
                // /remote/zone/3/command/X/a%20b, and the split gives remote, zone, 3, command, X
                // and a%20b.
                var commands = arrQuery[0].Split('/'.ToString().ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

                Command = new PlayerCommand { Value = new List<string>() };

                int next = 0;

                for (int i = 0; i < commands.Length; i++)
                {
                    string command = commands[i];

                    switch (command)
                    {
                        case "zone":
                            // next always equals i, so this reads the segment after zone, e.g. 3;
                            // a missing or non-numeric segment throws and Parse returns false.
                            Command.ChNo = Convert.ToInt32(commands[next + 1]);

                            break;

                        case "command":
                            // The name is matched case-insensitively; an unknown name throws and
                            // Parse returns false.
                            Command.Code = (PlayerCommands)Enum.Parse(typeof(PlayerCommands), commands[next + 1], true);

                            if (!string.IsNullOrEmpty(data))
                            {
                                Command.Data = data;
                            }

                            if (i < commands.Length)
                            {
                                // Values start two segments after command, skipping the command
                                // name, and each is percent-decoded, e.g. a%20b becomes "a b".
                                for (var i2 = i + 2; i2 < commands.Length; i2++)
                                {
                                    Command.Value.Add(Uri.UnescapeDataString(commands[i2]));
                                }
                            }

                            break;
                    }

                    next++;
                }

                LogWriter.WriteLine(Command.Channel, "Remote Command " + Command.Code, LogMode.Verbose, SourceThread.Server);

                return true;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine("HttpRequest.Parse " + ex.Message, LogMode.Error, SourceThread.RemoteServer);

                return false;
            }
        }
    }
}
