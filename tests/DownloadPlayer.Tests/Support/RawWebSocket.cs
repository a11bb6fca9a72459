/*
 * Connects over TCP and sends an HTTP upgrade request with a random key. It then reads the reply
 * one byte at a time up to the blank line, keeping it unchecked in Handshake. After that, Send
 * writes exactly one frame and Receive reads exactly one frame. Reads time out after 30 s, and a
 * closed connection raises EndOfStreamException.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace DownloadPlayer.Tests.Support
{
    /// <summary>
    /// A bare WebSocket client (RFC 6455) for the player's push channel: it sends one masked text
    /// frame at a time and reads the server's unmasked text frames.
    /// </summary>
    public sealed class RawWebSocket : IDisposable
    {
        private readonly TcpClient _client = new TcpClient();
        private readonly NetworkStream _stream;

        public RawWebSocket(int port, string path)
        {
            _client.Connect("127.0.0.1", port);
            _stream = _client.GetStream();
            _stream.ReadTimeout = 30000;
            // The key is sixteen random bytes from a GUID, base64 encoded.
            var key = Convert.ToBase64String(Guid.NewGuid().ToByteArray());
            var request = Encoding.ASCII.GetBytes("GET " + path + " HTTP/1.1\r\nHost: 127.0.0.1\r\nUpgrade: websocket\r\nConnection: Upgrade\r\n" +
                                                  "Sec-WebSocket-Key: " + key + "\r\nSec-WebSocket-Version: 13\r\n\r\n");
            _stream.Write(request, 0, request.Length);
            var headers = new StringBuilder();
            while (!headers.ToString().EndsWith("\r\n\r\n")) headers.Append((char)ReadByte());
            Handshake = headers.ToString();
        }

        public string Handshake { get; }

        public string Receive()
        {
            // Only the opcode and the length come from the header. A text frame (opcode 1) yields
            // its text; any other frame yields an empty string once its payload has been consumed.
            var opcode = ReadByte() & 0x0F;
            long length = ReadByte() & 0x7F;
            // A length of 126 means a 16-bit big-endian length follows, and 127 a 64-bit one. For
            // example, bytes 0x01 0x00 after 126 give 256.
            if (length == 126) length = (ReadByte() << 8) | ReadByte();
            else if (length == 127) { length = 0; for (var i = 0; i < 8; i++) length = (length << 8) | (uint)ReadByte(); }
            var payload = new byte[length];
            for (var read = 0; read < length;) read += _stream.Read(payload, read, (int)length - read);
            return opcode == 1 ? Encoding.UTF8.GetString(payload) : "";
        }

        public void Send(string text)
        {
            var payload = Encoding.UTF8.GetBytes(text);
            var mask = Guid.NewGuid().ToByteArray();
            var frame = new MemoryStream();
            frame.WriteByte(0x81);
            // Payloads under 126 bytes put their length in the second byte beside the mask bit.
            // Longer ones use the 126 marker and two length bytes, high byte first.
            if (payload.Length < 126) frame.WriteByte((byte)(0x80 | payload.Length));
            else { frame.WriteByte(0x80 | 126); frame.WriteByte((byte)(payload.Length >> 8)); frame.WriteByte((byte)payload.Length); }
            // The first four GUID bytes are the mask. Each payload byte i is XORed with mask byte
            // i mod 4.
            frame.Write(mask, 0, 4);
            for (var i = 0; i < payload.Length; i++) frame.WriteByte((byte)(payload[i] ^ mask[i % 4]));
            _stream.Write(frame.ToArray(), 0, (int)frame.Length);
        }

        private int ReadByte()
        {
            var value = _stream.ReadByte();
            if (value < 0) throw new EndOfStreamException();
            return value;
        }

        public void Dispose()
        {
            _client.Close();
        }
    }
}
