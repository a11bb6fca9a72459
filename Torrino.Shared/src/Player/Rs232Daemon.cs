/*
 * Drives an external device over a serial port from two background threads. Start launches a
 * reader thread and a writer thread. The reader loads port settings and command strings from the
 * device's section of config/Devices.conf, reopens the port whenever it is closed, and passes each
 * received response to the channel as a keyboard interrupt command. The writer sends whatever is
 * in RequestSendString once a second and then clears it. Commands go out either as text plus a
 * terminator or as delimited decimal byte values, and each time the port opens the disconnect
 * commands, the status query and the connect commands are sent.
 */
using Torrino.Shared.Configuration;
using Torrino.Shared.Logging;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Threading;

namespace Torrino.Shared.Player
{
    public class Rs232Daemon
    {
        /// <summary>
        /// Lock target for both threads. OpenPort(string) assigns a new SerialPort here, so locks
        /// taken afterwards use the new instance while code already inside a lock still holds the
        /// old one.
        /// </summary>
        SerialPort _rs232Port = new SerialPort();
        /// <summary>
        /// Starts as a default configuration and is replaced only when ReadConfiguration succeeds,
        /// so a failed read leaves the earlier values in use.
        /// </summary>
        Rs232Configuration _rs232Config = new Rs232Configuration();

        Thread _rs232DataReaderThread;
        Thread _rs232DataWriterThread;

        /// <summary>
        /// Sentinel for LastInputSelected, restored after every OpenPort() attempt.
        /// </summary>
        const int InputNotSet = -1;

        PlayerSettings Settings { get; set; }
        string RootPath { get; set; }
        /// <summary>
        /// Only the constructor assigns this, so it stays empty.
        /// </summary>
        public string LastStatusString { get; }
        public int LastInputSelected { get; private set; }
        /// <summary>
        /// Mailbox for the writer thread: a non-empty value is sent on its next one-second tick and
        /// then cleared, and a value overwritten before that tick is never sent.
        /// </summary>
        public string RequestSendString { get; set; }
        /// <summary>
        /// Copy of the last value the writer thread took from RequestSendString, kept after the
        /// mailbox is cleared.
        /// </summary>
        public string LastRequestSendString { get; set; }

        public Rs232Daemon()
        {
            LastStatusString = "";
            LastInputSelected = InputNotSet;
        }

        public void Dispose()
        {
            Stop();
        }

        public void Start(string rootPath, PlayerSettings channelSettings)
        {
            try
            {
                // Settings and RootPath are stored before Stop() because Stop logs with
                // Settings.Index and the reader thread later builds the config path from RootPath.
                // Stopping first keeps a second Start from leaving two readers on the port.
                Settings = channelSettings;
                RootPath = rootPath;

                Stop();

                LogWriter.WriteLine(Settings.Index, "Starting RS232 Device Daemon", LogMode.Information, SourceThread.ComDevice);

                // The reader thread reads the configuration itself, so the writer may tick before
                // it is loaded and then works with the earlier configuration.
                _rs232DataReaderThread = new Thread(DataReader) { Name = "DataReaderThread" };
                _rs232DataReaderThread.Start();
                // Sleep(0) only gives up the rest of the current time slice.
                Thread.Sleep(0);

                _rs232DataWriterThread = new Thread(DataWriter) { Name = "DataWriterThread" };
                _rs232DataWriterThread.Start();
                Thread.Sleep(0);

            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(Settings.Index, "RS232Daemon.Start() " + ex.Message, LogMode.Error, SourceThread.ComDevice);
            }
        }

        /// <summary>
        /// Sends the disconnect commands while the port may still be open, then aborts both
        /// threads. Settings must already be set, since it is read for logging, including inside
        /// the catch.
        /// </summary>
        public void Stop()
        {
            try
            {
                LogWriter.WriteLine(Settings.Index, "Stopping RS232 Device Daemon", LogMode.Information, SourceThread.ComDevice);

                lock (_rs232Port)
                {
                    OnDisconnect();

                    _rs232DataWriterThread?.Abort();
                    // Aborting the reader runs its finally block, which calls ClosePort. If the
                    // port is still open, that sends the disconnect commands again and closes it.
                    _rs232DataReaderThread?.Abort();
                }

            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(Settings.Index, "RS232Daemon.Start() " + ex.Message, LogMode.Error, SourceThread.ComDevice);
            }
        }

        /// <summary>
        /// Builds _rs232Config from the section named by Settings.DeviceRs232 in
        /// config/Devices.conf under RootPath, with a default for each key. Enum values are parsed
        /// case-insensitively, so "even" and "EVEN" both give Parity.Even. An unknown name throws,
        /// the catch logs it, and the previous configuration stays.
        /// </summary>
        void ReadConfiguration()
        {
            try
            {
                LogWriter.WriteLine(Settings.Index, "Reading RS232 Device Configuration", LogMode.Verbose, SourceThread.ComDevice);

                string file = System.IO.Path.Combine(RootPath, "config", "Devices.conf");
                string sectionName = Settings.DeviceRs232;

                ConfigFile cfg = new ConfigFile(file, sectionName);

                // OnConnect and OnDisconnect are split using the delimiter read here. Hex commands
                // are kept whole, because that delimiter separates their bytes.
                CommandType cmdType = (CommandType)Enum.Parse(typeof(CommandType), Convert.ToString(cfg.Get("COMMANDTYPE", "String")), true);
                string cmdDelimiter = Convert.ToString(cfg.Get("CMDDELIMETER", ","));
                string listDelimiter = cmdType == CommandType.Hex ? null : cmdDelimiter;
                // BAUDRATE defaults to 0, which OpenPort(string) rejects, so the port does not
                // open until the file sets a positive rate. The terminators pass through
                // FormatEscapeChars, so the text \r\n in the file becomes a real carriage return
                // and line feed. CMDMAXLENGTH caps how many bytes one read pass keeps.
                _rs232Config = new Rs232Configuration()
                {
                    Port = Convert.ToString(cfg.Get("PORT", "COM1")),
                    BaudRate = Convert.ToInt32(cfg.Get("BAUDRATE", "0")),
                    DataBits = Convert.ToInt32(cfg.Get("DATABITS", "8")),
                    Parity = (Parity)Enum.Parse(typeof(Parity), Convert.ToString(cfg.Get("PARITY", "None")), true),
                    FlowControl = (Handshake)Enum.Parse(typeof(Handshake), Convert.ToString(cfg.Get("FLOWCONTROL", "None")), true),
                    StopBits = (StopBits)Enum.Parse(typeof(StopBits), Convert.ToString(cfg.Get("STOPBITS", "One")), true),
                    CmdType = cmdType,
                    CmdPowerOn = Convert.ToString(cfg.Get("POWERON", "")),
                    CmdPowerOff = Convert.ToString(cfg.Get("POWEROFF", "")),
                    CmdCecOn = Convert.ToString(cfg.Get("CECON", "")),
                    CmdCecOff = Convert.ToString(cfg.Get("CECOFF", "")),
                    CmdStatus = Convert.ToString(cfg.Get("STATUS", "S")),
                    CmdDelimiter = cmdDelimiter,
                    CmdTerminator = FormatEscapeChars(Convert.ToString(cfg.Get("CMDTERMINATOR", ""))),
                    RspTerminator = FormatEscapeChars(Convert.ToString(cfg.Get("RSPTERMINATOR", ""))),
                    RspStatus = Convert.ToString(cfg.Get("RSPSTATUS", "1")),
                    RspOk = Convert.ToString(cfg.Get("RSPOK", "OK")),
                    RspHeader = Convert.ToString(cfg.Get("RSPHEADER", "")),
                    OnConnect = FormatCmdToList(Convert.ToString(cfg.Get("ONCONNECT", "")), listDelimiter),
                    OnDisconnect = FormatCmdToList(Convert.ToString(cfg.Get("ONDISCONNECT", "")), listDelimiter),
                    CmdMaxLength = Convert.ToInt32(cfg.Get("CMDMAXLENGTH", "100"))
                };

                LogWriter.WriteLine(Settings.Index, "Read RS232 Device Configuration " + _rs232Config?.ToString(), LogMode.Verbose, SourceThread.ComDevice);
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(Settings.Index, "ReadConfiguration " + ex.Message, LogMode.Error, SourceThread.ComDevice);
            }
        }

        /// <summary>
        /// Every character of delimiter is a separator and empty pieces are dropped: "A,,B" with
        /// "," gives ["A","B"], and an empty cmd gives an empty list. With no delimiter the whole
        /// cmd is one entry, even if empty, and WritePort later skips an empty entry.
        /// </summary>
        List<string> FormatCmdToList(string cmd, string delimiter)
        {
            try
            {
                if (string.IsNullOrEmpty(delimiter))
                {
                    return new List<string>() { cmd };
                }

                return cmd.Split(delimiter.ToCharArray(), StringSplitOptions.RemoveEmptyEntries).ToList();
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(Settings.Index, "RS232Daemon FormatCmdToList() " + ex.Message, LogMode.Error, SourceThread.ComDevice);
                return new List<string>() { cmd };
            }
        }
        /// <summary>
        /// Turns the two-character sequences \n and \r typed in the config file into a line feed
        /// and a carriage return. No other escapes are handled.
        /// </summary>
        string FormatEscapeChars(string value)
        {
            return value.Replace("\\n", "\n").Replace("\\r", "\r");
        }

        /// <summary>
        /// Used for string commands. The terminator has already been unescaped by
        /// ReadConfiguration.
        /// </summary>
        string FormatCmdToString(string cmd, string terminator)
        {
            return cmd + terminator;
        }

        /// <summary>
        /// Each delimited token is parsed with byte.Parse as a decimal number from 0 to 255, so
        /// "2,65,3" with "," gives bytes 2, 65 and 3. The terminator is split and parsed the same
        /// way and is appended only when the configured CmdTerminator is non-empty. A token such as
        /// "0x41" or "300" makes the method log and return null.
        /// </summary>
        List<byte> FormatCmdToBytes(string cmd, string delimiter, string terminator)
        {
            try
            {
                List<byte> byteArray = new List<byte>();

                List<string> sArray = cmd.Split(delimiter.ToCharArray()).ToList();
                foreach (string s in sArray)
                {
                    byteArray.Add(byte.Parse(s));
                }

                // Callers already hold this lock. Monitor locks are reentrant, so the same thread
                // does not block here.
                lock (_rs232Port)
                {
                    if (string.IsNullOrEmpty(_rs232Config.CmdTerminator))
                    {
                        return byteArray;
                    }

                    List<string> terminatorArray = terminator.Split(delimiter.ToCharArray()).ToList();
                    foreach (string s in terminatorArray)
                    {
                        byteArray.Add(byte.Parse(s));
                    }

                }

                return byteArray;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(Settings.Index, "ConvertCmdToBytes Failed " + cmd + " " + ex.Message, LogMode.Error, SourceThread.ComDevice);
                return null;
            }
        }

        void OpenPort()
        {
            try
            {
                // Closing first sends the disconnect commands if a port is already open.
                ClosePort();

                LogWriter.WriteLine(Settings.Index, "Opening RS232 Port", LogMode.Verbose, SourceThread.ComDevice);

                if (string.IsNullOrEmpty(_rs232Config.Port))
                {
                    throw new Exception("PortName Empty or Null");
                }

                // "*" tries each name from SerialPort.GetPortNames in the order returned and keeps
                // the first that opens. If none opens, the last failed SerialPort stays in
                // _rs232Port, closed, and DataReader tries again on a later pass.
                if (_rs232Config.Port == "*")
                {
                    LogWriter.WriteLine(Settings.Index, "Device Port Search *", LogMode.Verbose, SourceThread.ComDevice);
                    string[] ports = SerialPort.GetPortNames();

                    foreach (string port in ports)
                    {
                        if (!OpenPort(port))
                        {
                            continue;
                        }

                        LogWriter.WriteLine(Settings.Index, "Device Port Open " + port, LogMode.Verbose, SourceThread.ComDevice);
                        break;
                    }
                }
                else
                {
                    if (OpenPort(_rs232Config.Port))
                    {
                        LogWriter.WriteLine(Settings.Index, "Device Port Open " + _rs232Config.Port, LogMode.Verbose, SourceThread.ComDevice);
                    }
                }

            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(Settings.Index, "RS232Daemon " + ex.Message, LogMode.Error, SourceThread.ComDevice);
            }
            finally
            {
                // Runs on every attempt, successful or not, so the selected input is forgotten
                // whenever the port is reopened.
                LastInputSelected = InputNotSet;
            }
        }

        void ClosePort()
        {
            try
            {
                if (_rs232Port == null)
                {
                    return;
                }
                // Only an open port gets the disconnect commands before closing.
                if (_rs232Port.IsOpen)
                {
                    OnDisconnect();

                    LogWriter.WriteLine(Settings.Index, "Closing RS232 Port", LogMode.Verbose, SourceThread.ComDevice);
                    _rs232Port.Close();
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(Settings.Index, "RS232Daemon " + ex.Message, LogMode.Error, SourceThread.ComDevice);

            }
        }

        /// <summary>
        /// Runs right after Open. It writes the ONDISCONNECT commands, then queues CmdStatus in
        /// RequestSendString for the writer thread's next tick, then writes each ONCONNECT command
        /// in list order.
        /// </summary>
        void OnConnect()
        {
            try
            {
                lock (_rs232Port)
                {
                    LogWriter.WriteLine(Settings.Index, "RS232Daemon OnDisconnect. " + _rs232Config.OnDisconnect, LogMode.Verbose, SourceThread.ComDevice);
                    WritePort(_rs232Config.CmdType, _rs232Config.OnDisconnect, _rs232Config.CmdDelimiter, _rs232Config.CmdTerminator);
                }

                lock (_rs232Port)
                {
                    RequestSendString = _rs232Config.CmdStatus;

                    if (_rs232Config.OnConnect.Count >= 1)
                    {
                        foreach (var cmd in _rs232Config.OnConnect)
                        {
                            WritePort(_rs232Config.CmdType, cmd, _rs232Config.CmdDelimiter, _rs232Config.CmdTerminator);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(Settings.Index, "RS232Daemon OnConnect() " + ex.Message, LogMode.Error, SourceThread.ComDevice);
            }
        }

        /// <summary>
        /// Writes each ONDISCONNECT entry. WritePort skips them when the port is not open, so on a
        /// closed port nothing is sent.
        /// </summary>
        void OnDisconnect()
        {
            try
            {
                //Do this on exit
                lock (_rs232Port)
                {

                    LogWriter.WriteLine(Settings.Index, "RS232Daemon OnDisconnect. " + _rs232Config.OnDisconnect, LogMode.Verbose, SourceThread.ComDevice);
                    WritePort(_rs232Config.CmdType, _rs232Config.OnDisconnect, _rs232Config.CmdDelimiter, _rs232Config.CmdTerminator);
                }

            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(Settings.Index, "RS232Daemon OnConnect() " + ex.Message, LogMode.Error, SourceThread.ComDevice);
            }
        }

        /// <summary>
        /// Puts a new port for portName into _rs232Port before any check, so even a failed attempt
        /// leaves that closed port in the field. Baud must be positive, and data bits are applied
        /// only when positive; otherwise the SerialPort default stays. Parity, stop bits and
        /// handshake are each set in their own try so the log names the setting the driver
        /// rejected. True is returned once Open succeeds, whatever OnConnect does, since OnConnect
        /// catches its own errors.
        /// </summary>
        bool OpenPort(string portName)
        {
            try
            {
                _rs232Port = new SerialPort(portName);

                if (_rs232Config.BaudRate <= 0)
                {
                    throw new Exception("Baud rate 0");
                }

                _rs232Port.BaudRate = _rs232Config.BaudRate;

                if (_rs232Config.DataBits > 0)
                {
                    _rs232Port.DataBits = _rs232Config.DataBits;
                }

                //Mono Compatible order of setting. 
                try
                {
                    _rs232Port.Parity = _rs232Config.Parity;
                }
                catch (Exception ex)
                {
                    LogWriter.WriteLine(Settings.Index, "RS232Daemon Error Setting Parity " + ex.Message, LogMode.Error, SourceThread.ComDevice);
                    return false;
                }

                try
                {
                    _rs232Port.StopBits = _rs232Config.StopBits;
                }
                catch (Exception ex)
                {
                    LogWriter.WriteLine(Settings.Index, "RS232Daemon Error Setting StopBits " + ex.Message, LogMode.Error, SourceThread.ComDevice);
                    return false;
                }

                try
                {
                    _rs232Port.Handshake = _rs232Config.FlowControl;
                }
                catch (Exception ex)
                {
                    LogWriter.WriteLine(Settings.Index, "RS232Daemon Error Setting Handshake " + ex.Message, LogMode.Error, SourceThread.ComDevice);
                    return false;
                }

                try
                {
                    _rs232Port.Open();
                    OnConnect();
                    LogWriter.WriteLine(Settings.Index, "Opened RS232 Port OK", LogMode.Verbose, SourceThread.ComDevice);
                    return true;

                }
                catch (Exception ex)
                {
                    LogWriter.WriteLine(Settings.Index, "RS232Daemon Error Opening Port " + ex.Message, LogMode.Error, SourceThread.ComDevice);
                    return false;

                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(Settings.Index, "RS232Daemon " + ex.Message, LogMode.Error, SourceThread.ComDevice);
                return false;
            }

        }

        /// <summary>
        /// A null list sends nothing, and entries go out one by one in list order.
        /// </summary>
        void WritePort(CommandType cmdType, List<string> cmd, string delimiter, string terminator)
        {
            if (cmd == null) return;

            foreach (string c in cmd)
            {
                WritePort(cmdType, c, delimiter, terminator);
            }
        }

        /// <summary>
        /// Empty commands and a closed port send nothing. String commands go out as cmd plus
        /// terminator through SerialPort.Write(string), which encodes with the port's Encoding. Hex
        /// commands go out as the bytes from FormatCmdToBytes.
        /// </summary>
        void WritePort(CommandType cmdType, string cmd, string delimiter, string terminator)
        {
            try
            {
                if (string.IsNullOrEmpty(cmd))
                {
                    return;
                }

                switch (cmdType)
                {
                    case CommandType.String:
                        if (_rs232Port.IsOpen)
                            _rs232Port.Write(FormatCmdToString(cmd, terminator));

                        break;
                    case CommandType.Hex:
                        if (_rs232Port.IsOpen)
                        {
                            List<byte> commandBytes = FormatCmdToBytes(cmd, delimiter, terminator);
                            // When FormatCmdToBytes returns null, this line throws and the catch
                            // below logs it, so nothing is written.
                            _rs232Port.Write(commandBytes.ToArray(), 0, commandBytes.Count);
                        }

                        break;

                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(Settings.Index, "RS232Daemon WritePort() " + ex.Message, LogMode.Error, SourceThread.ComDevice);
            }
        }

        /// <summary>
        /// Every second, under the port lock, sends the pending RequestSendString once and clears
        /// it. Runs until DownloadPlayer.ModeShutdownApp is set or the thread is aborted.
        /// </summary>
        void DataWriter()
        {
            while (!DownloadPlayer.ModeShutdownApp)
            {
                try
                {
                    Thread.Sleep(1000);

                    lock (_rs232Port)
                    {
                        if (!string.IsNullOrEmpty(RequestSendString))
                        {
                            try
                            {
                                LastRequestSendString = RequestSendString;

                                LogWriter.WriteLine(Settings.Index, "RS232Daemon Input Change Request. " + RequestSendString, LogMode.Verbose, SourceThread.ComDevice);
                                WritePort(_rs232Config.CmdType, RequestSendString, _rs232Config.CmdDelimiter, _rs232Config.CmdTerminator);
                            }
                            catch (IndexOutOfRangeException) { ; }
                            finally
                            {
                                // Clearing in finally means a failed write is not retried.
                                RequestSendString = "";
                            }
                        }
                    }

                }
                catch (ThreadAbortException)
                {
                    // Stop aborts this thread, and returning here ends the loop.
                    return;
                }
                catch (Exception ex)
                {
                    LogWriter.WriteLine(Settings.Index, "RS232Daemon " + ex.Message, LogMode.Error, SourceThread.ComDevice);
                }
            }
        }

        /// <summary>
        /// Loads the configuration, then every 250 ms makes sure the port is open and drains any
        /// waiting bytes into responses. When the loop ends for any reason, the finally block
        /// closes the port.
        /// </summary>
        void DataReader()
        {
            try
            {
                ReadConfiguration();

                while (!DownloadPlayer.ModeShutdownApp)
                {
                    try
                    {
                        Thread.Sleep(250);

                        if (_rs232Port == null)
                        {
                            continue;
                        }

                        lock (_rs232Port)
                        {
                            if (!_rs232Port.IsOpen)
                            {
                                OpenPort();
                                // This wait happens while holding the lock, so a thread locking
                                // the same port object waits along with it.
                                Thread.Sleep(5000);
                            }

                            if (!_rs232Port.IsOpen)
                            {
                                continue;
                            }

                            if (_rs232Port.BytesToRead == 0)
                            {
                                continue;
                            }

                            // Each ReadByte waits at most 500 ms.
                            _rs232Port.ReadTimeout = 500;

                            List<byte> byteArray = new List<byte>();
                            // Reading stops as soon as no more bytes are waiting, so a reply that
                            // arrives in pieces can be handled over several passes and split into
                            // separate responses.
                            while (!DownloadPlayer.ModeShutdownApp)
                            {
                                if (_rs232Port.BytesToRead == 0)
                                {
                                    break;
                                }

                                byte theByte = Convert.ToByte(_rs232Port.ReadByte());

                                // The byte just read is dropped when the buffer is full. With
                                // CmdMaxLength 100 and 150 bytes waiting, 100 are kept, the 101st
                                // is discarded, and the rest are read on the next pass.
                                if (byteArray.Count >= _rs232Config.CmdMaxLength)
                                {
                                    break;
                                }

                                byteArray.Add(theByte);
                            }

                            // Leading and trailing whitespace is trimmed here. A terminator made
                            // only of whitespace such as "\r\n" still splits the buffer.
                            string fullResponse = System.Text.Encoding.Default.GetString(byteArray.ToArray()).Trim();

                            string[] responseSplit;
                            if (!string.IsNullOrEmpty(_rs232Config.RspTerminator))
                            {
                                // Each character of RspTerminator is a separator and empty pieces
                                // are dropped. For example, "OK\r\nS1\r\n" with terminator "\r\n"
                                // is trimmed to "OK\r\nS1" and splits into "OK" and "S1".
                                responseSplit = fullResponse.Split(_rs232Config.RspTerminator.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                            }
                            else
                            {
                                // Without a terminator, the whole trimmed text is one response,
                                // even when it is empty.
                                responseSplit = new string[1] { fullResponse };
                            }

                            foreach (string rsp in responseSplit)
                            {
                                // The log line shows the whole response, so it repeats once for
                                // each piece.
                                LogWriter.WriteLine(Settings.Index, "RS232Daemon received " + fullResponse, LogMode.Verbose, SourceThread.ComDevice);
                                // Each piece is passed, in received order, to this channel's
                                // RequestCommand as an InterruptKeyboard command.
                                DownloadPlayer.Channels[Settings.Index].RequestCommand(PlayerCommands.InterruptKeyboard, new object[] { rsp });
                            }
                        }

                    }
                    catch (ThreadAbortException)
                    {
                        return;
                    }
                    catch (Exception ex)
                    {
                        LogWriter.WriteLine(Settings.Index, "RS232Daemon " + ex.Message, LogMode.Error, SourceThread.ComDevice);
                    }
                }

            }
            finally
            {
                // Sends the disconnect commands and closes the port when the loop ends or the
                // thread is aborted.
                ClosePort();
            }
        }
    }
}
