/*
 * Runs a console loop that reads an install code, checks it through the shared pin activation with
 * the given hardware value, asks the user to confirm the site found, and then creates the player,
 * saves settings and creates a certificate.
 */
using Torrino.Shared.Downloader;
using Torrino.Shared.Encryption;
using System;

namespace Torrino.Shared.Player.UI
{
    public class ConsolePinEntry : IRegisterPlayer
    {
        private readonly SharedPinActivation _pinActivation = new SharedPinActivation();
        private bool _retryPinCode = true;

        public bool Register(string hardware)
        {
            // A completed event from the activation also ends the loop, even without the
            // confirmation below.
            _pinActivation.ProgressCompletedEvent += delegate (object sender, EventArgs e)
            {
                _retryPinCode = false;
            };

            _pinActivation.ProgressErrorEvent += delegate (object sender, ProgressEventArgs e)
            {
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine(e.Message);
                Console.ResetColor();
            };

            _pinActivation.ProgressUpdatedEvent += delegate (object sender, ProgressEventArgs e)
            {
                Console.ResetColor();
                Console.WriteLine(e.Message);
            };

            // The loop repeats until a confirmed site or a completed event clears the flag.
            while (_retryPinCode)
            {
                Console.WriteLine("Please enter an Install Code.");

                string pinCode = Console.ReadLine();

                if (string.IsNullOrEmpty(pinCode))
                {
                    Console.WriteLine("Install Code cannot be empty or null.");
                    continue;
                }

                _pinActivation.SyncProcessPinCode(pinCode, hardware);
             
                // Only statuses 1 and 2 lead to a confirmation prompt; any other status falls
                // through and asks for a new code.
                if (_pinActivation.SiteStatus == 1 || _pinActivation.SiteStatus == 2)
                {
                    Console.WriteLine("Found: " + _pinActivation.PlayerInfo.Sitename + " Correct? Y/n");
                    var key = Console.ReadKey();

                    // Enter counts as yes, so the default answer is to accept the site.
                    if (key.Key == ConsoleKey.Y || key.Key == ConsoleKey.Enter)
                    {
                        _retryPinCode = false;

                        DownloadPlayer.Create(_pinActivation.PlayerInfo);
                        DownloadPlayer.SaveSettings(0);

                        // The certificate is built from the general settings only after the player
                        // has been created and the settings saved.
                        Certificate.Create(DownloadPlayer.GeneralSettings.LicenceKey,
                            DownloadPlayer.GeneralSettings.MachineKey, DownloadPlayer.GeneralSettings.ApplicationPath, DownloadPlayer.GeneralSettings.DaysOfflineAllowed);
                        continue;
                    }

                    // Any other key resets the status to -1 and prompts for a new code.
                    _pinActivation.SiteStatus = -1;
                    _retryPinCode = true;
                    continue;
                }
            }
            // Every path that leaves the loop returns true.
            return true;
        }
    }
}
