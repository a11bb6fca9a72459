/*
 * Implements the server side of the WebSocket wire format for the remote-control connection:
 * answering the HTTP upgrade, unmasking client frames and framing outgoing text. Handshake writes
 * the upgrade response on the HTTP stream. After that, a subclass such as WebSocket decodes
 * received bytes with ParsePayloadFromFrame and sends replies built by CreateFrameFromString. The
 * class keeps no state, and both frame methods log errors and return null instead of throwing.
 */
using System;
using System.Collections;
using System.IO;
using System.Net.Sockets;
using System.Text;
using Torrino.Shared.Encryption;
using Torrino.Shared.Logging;

namespace Torrino.Shared.Player.Remote.Server
{
    public class WebSocketBase
    {
        /// <summary>
        /// Values are the 4-bit opcodes carried in a frame's first byte; CreateFrameFromString
        /// combines one with the final-fragment bit 0x80.
        /// </summary>
        protected enum Opcode
        {
            /// <summary>
            /// Fragment
            /// </summary>
            Fragment = 0,
            /// <summary>
            /// Text
            /// </summary>
            Text = 1,
            /// <summary>
            /// Binary
            /// </summary>
            Binary = 2,
            /// <summary>
            /// Close Connection
            /// </summary>
            CloseConnection = 8,
            /// <summary>
            /// Ping
            /// </summary>
            Ping = 9,
            /// <summary>
            /// Pong
            /// </summary>
            Pong = 10
        }

        /// <summary>
        /// Writes the 101 upgrade response. Sec-WebSocket-Accept is the hash of the client's
        /// Sec-WebSocket-Key with the protocol's fixed GUID appended, which the client checks
        /// against its own result. If building or writing the response throws, the error is logged
        /// and false is returned.
        /// </summary>
        public bool Handshake(StreamWriter sw, Hashtable headers)
        {
            try
            {
                const string magicString = "258EAFA5-E914-47DA-95CA-C5AB0DC85B11";
                // A missing key header leaves only the constant to hash, because a null Hashtable
                // value interpolates as an empty string.
                string clientKey = $"{headers["Sec-WebSocket-Key"]}{magicString}";
                string clientKeyHash = Sha1.Hash(clientKey);

                sw.Write("HTTP/1.1 101 Switching Protocols\r\n");
                sw.Write("Upgrade: websocket\r\n");
                sw.Write("Connection: Upgrade\r\n");
                sw.Write($"Sec-WebSocket-Accept: {clientKeyHash}\r\n");
                sw.Write("Content-Length: 0\r\n");
                sw.Write("Connection: close\r\n");
                sw.Write("\r\n");
                sw.Flush();

                LogWriter.WriteLine(@"Websocket handshake complete, sending upgrade response.", LogMode.Verbose, SourceThread.RemoteServer);

                return true;
            }
            catch (Exception exp)
            {
                LogWriter.WriteLine("HttpWebSocket HandShake " + exp.Message, LogMode.Error, SourceThread.RemoteServer);
                return false;
            }
        }

        /// <summary>
        /// Reads one client frame from the start of the buffer and returns its unmasked payload.
        /// The low 7 bits of byte 1 give the length directly (0 to 125). A value of 126 means a
        /// 16-bit big-endian length in bytes 2 and 3, and 127 means a 64-bit one in bytes 2 to 9.
        /// The 4-byte mask key follows the length, then the data.
        /// </summary>
        protected byte[] ParsePayloadFromFrame(byte[] incomingFrameBytes)
        {
            try
            {
                long length = 0;
                long totalLength = 0;
                const long payloadIdx = 0;

                // Byte 1 being zero means an unmasked frame with an empty payload, which is
                // treated as nothing to return.
                if (incomingFrameBytes[1] == 0)
                {
                    return null;

                }

                var key = new byte[4];
                long keyIndex = 0;

                if ((incomingFrameBytes[1] & 0x7F) < 126)
                {
                    length = incomingFrameBytes[1] & 0x7F;
                    keyIndex = 2;
                    // totalLength adds 2 header bytes and 4 mask bytes. For example, byte 1 = 0x85
                    // gives length 5, the key in bytes 2 to 5, the data in bytes 6 to 10, and
                    // totalLength 11.
                    totalLength = length + 6;
                }
                if ((incomingFrameBytes[1] & 0x7F) == 126)
                {
                    // The bytes are passed in reverse because the frame is big-endian and
                    // BitConverter reads in machine order.
                    length = BitConverter.ToUInt16(new[] { incomingFrameBytes[3], incomingFrameBytes[2] }, 0);
                    keyIndex = 4;
                    totalLength = length + 8;

                }
                if ((incomingFrameBytes[1] & 0x7F) == 127)
                {
                    length = BitConverter.ToInt64(new[] { incomingFrameBytes[9], incomingFrameBytes[8], incomingFrameBytes[7], incomingFrameBytes[6], incomingFrameBytes[5], incomingFrameBytes[4], incomingFrameBytes[3], incomingFrameBytes[2] }, 0);
                    keyIndex = 10;
                    totalLength = length + 14;

                }

                // A negative 64-bit length or a frame longer than the buffer is rejected; the
                // exception is caught below, logged, and null is returned.
                if (length < 0 || totalLength < 0 || totalLength > incomingFrameBytes.Length)
                {
                    throw new Exception("The buffer length is smaller than the data length.");
                }

                long dataIndex = keyIndex + 4;

                key[0] = incomingFrameBytes[keyIndex];
                key[1] = incomingFrameBytes[keyIndex + 1];
                key[2] = incomingFrameBytes[keyIndex + 2];
                key[3] = incomingFrameBytes[keyIndex + 3];

                var data = new byte[length];

                Array.Copy(incomingFrameBytes, dataIndex, data, payloadIdx, length);

                for (int i = 0; i < data.Length; i++)
                {
                    // Each byte is XORed with the key byte at its position modulo 4; for example,
                    // payload byte 5 uses key[1].
                    data[i] = (byte)(data[i] ^ key[i % 4]);
                }

                return data;
            }
            catch (Exception exp)
            {

                LogWriter.WriteLine("ParsePayloadFromFrame " + exp.Message, LogMode.Error, SourceThread.RemoteServer);
                return null;
            }
        }

        /// <summary>
        /// Builds one unmasked final frame around the UTF-8 bytes of message, using the shortest
        /// length form. A 300-byte message takes the 126 form with buffer[2] = 0x01 and buffer[3] =
        /// 0x2C (300 = 0x012C), giving a 304-byte frame.
        /// </summary>
        protected byte[] CreateFrameFromString(string message, Opcode opcode = Opcode.Text)
        {
            try
            {
                byte[] messageInBytes = Encoding.UTF8.GetBytes(message);

                byte[] buffer;
                if (messageInBytes.Length < 126)
                {
                    buffer = new byte[2 + messageInBytes.Length];
                    buffer[1] = (byte)messageInBytes.Length;

                    Array.Copy(messageInBytes, 0, buffer, 2, messageInBytes.Length);
                }
                else if (messageInBytes.Length >= 126 && messageInBytes.Length <= 65535)
                {
                    buffer = new byte[4 + messageInBytes.Length];
                    buffer[1] = 126;
                    buffer[2] = (byte)((messageInBytes.Length >> 8) & 255);
                    buffer[3] = (byte)((messageInBytes.Length) & 255);

                    Array.Copy(messageInBytes, 0, buffer, 4, messageInBytes.Length);
                }
                else
                {
                    // Beyond 65535 bytes the 8-byte length form is used; its top four bytes stay
                    // zero because an array length fits in 32 bits.
                    buffer = new byte[10 + messageInBytes.Length];
                    buffer[1] = 127;
                    buffer[2] = 0;
                    buffer[3] = 0;
                    buffer[4] = 0;
                    buffer[5] = 0;
                    buffer[6] = (byte)((messageInBytes.Length >> 24) & 255);
                    buffer[7] = (byte)((messageInBytes.Length >> 16) & 255);
                    buffer[8] = (byte)((messageInBytes.Length >> 8) & 255);
                    buffer[9] = (byte)((messageInBytes.Length) & 255);

                    Array.Copy(messageInBytes, 0, buffer, 10, messageInBytes.Length);
                }

                // The first byte is set last, for every length form; with the default Text opcode
                // it becomes 0x81.
                buffer[0] = (byte)((byte)opcode | 0x80);

                return buffer;
            }
            catch (Exception exp)
            {

                LogWriter.WriteLine("CreateFrameFromString " + exp.Message, LogMode.Error, SourceThread.RemoteServer);
                return null;
            }
        }
    }
}
