/*
 * Reads console key presses on a background thread and turns them into player actions. Mute-toggle
 * keys flip the master mute flag and the mixer. Enter sends every interrupt-enabled channel back
 * to its timetable. Any other key is looked up in each such channel's interrupt list and sent as a
 * command. Start replaces any running reader thread, Stop aborts it, and the loop also ends when
 * DownloadPlayer.ModeShutdownApp is set.
 */
using System;
using System.Threading;
using Torrino.Shared.Device;
using Torrino.Shared.Logging;

namespace Torrino.Shared.Player.Interrupts
{
    public class SharedInterruptHandler : IInterruptHandler
    {

        /// <summary>
        /// Calls on the mixer use ?., so without a mixer only the shared mute flag changes.
        /// </summary>
        private readonly IMasterVolume _volumeControl;

        private Thread InterruptThread { get; set; }

        public SharedInterruptHandler()
        {
            _volumeControl = MixerFactory.GetMixer();
        }

        public void Start()
        {
            try
            {
                InterruptThread?.Abort();
                InterruptThread = new Thread(KeyboardReader)
                {
                    Name = "Interrupt",
                    Priority = ThreadPriority.BelowNormal
                };
                InterruptThread.Start();
                Thread.Sleep(0);
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine("Starting Interrupt. " + ex.Message, LogMode.Error, SourceThread.Interrupt);

            }
        }

        public void Stop()
        {
            try
            {
                InterruptThread?.Abort();
                InterruptThread = null;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine("Stopping Interrupt. " + ex.Message, LogMode.Error, SourceThread.Interrupt);

            }
        }
        private void KeyboardReader()
        {
            while (!DownloadPlayer.ModeShutdownApp)
            {
                try
                {
                    // Keys typed while the previous key was being handled are read without echo
                    // and dropped, so a burst of presses acts only once.
                    while (Console.KeyAvailable)
                    {
                        LogWriter.WriteLine("Ignoring interrupt while input stops.", LogMode.Debug, SourceThread.Interrupt);
                        Console.ReadKey(true);
                    }
                    // After the pause, ReadKey blocks until the next press and echoes it, since
                    // intercept is not set.
                    Thread.Sleep(1000);

                    var key = Console.ReadKey();

                    // Presses whose KeyChar is zero are ignored before the switch, whatever their
                    // ConsoleKey.
                    if (key.KeyChar == 0) continue;

                    LogWriter.WriteLine("Interrupt key " + key.KeyChar.ToString(), LogMode.Information, SourceThread.Interrupt);

                    switch (key.Key)
                    {
                        case ConsoleKey.Insert:
                        case ConsoleKey.D0:
                        case ConsoleKey.NumPad0:
                        case ConsoleKey.F10:
                            // The shared mute flag decides the direction, so each press toggles:
                            // muted becomes unmuted and the reverse.
                            if (DownloadPlayer.MasterVolumeMute)
                            {
                                DownloadPlayer.MasterVolumeMute = false;
                                _volumeControl?.UnMute(1);
                            }
                            else
                            {
                                DownloadPlayer.MasterVolumeMute = true;
                                _volumeControl?.Mute(1);
                            }
                            break;

                        case ConsoleKey.Enter:
                            // Channels are indexed from 1; null slots and channels without
                            // interrupts enabled are skipped.
                            for (var i = 1; i < DownloadPlayer.Channels.Count; i++)
                            {
                                if (DownloadPlayer.Channels[i] == null) continue;

                                if (DownloadPlayer.Channels[i].Settings.InterruptEnabled)
                                    DownloadPlayer.Channels[i].RequestCommand(PlayerCommands.ReturnToTimeTable, true);
                            };

                            break;
                        default:
                            for (var i = 1; i < DownloadPlayer.Channels.Count; i++)
                            {
                                // Each channel has its own try, so a failure on one still lets the
                                // key reach the others.
                                try
                                {
                                    if (DownloadPlayer.Channels[i] == null) continue;
                                    if (DownloadPlayer.Channels[i].Settings.InterruptEnabled)
                                    {
                                        // The key's character is the lookup text, so pressing 5
                                        // looks for an interrupt under "5"; no match sends
                                        // nothing.
                                        var interrupt = DownloadPlayer.Channels[i].Interrupts.Find(key.KeyChar.ToString());
                                        if (interrupt != null)
                                        {
                                            DownloadPlayer.Channels[i].RequestCommand(interrupt);
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    LogWriter.WriteLine("Starting Interrupt. " + ex.Message, LogMode.Error, SourceThread.Interrupt);
                                }
                            }
                            
                            break;
                    }
                }
                catch (Exception ex)
                {
                    // Errors are logged and the loop waits for the next key.
                    LogWriter.WriteLine("Interrupt. " + ex.Message, LogMode.Error, SourceThread.Interrupt);
                }
            }
        }

    }
}
