/*
 * Checks a user-entered pin against the server and this device's hardware id, reporting through
 * events. AsyncProcessPinCode runs the check on a new thread and SyncProcessPinCode runs it on the
 * caller's; both first normalise the hardware id and store the pin. ProcessPinCode looks the pin
 * up through PlayerClient, binds an unbound record to this device, and rejects a licence status of
 * 3 or more or a different bound id. Event handlers run on whichever thread ran the check.
 */
using Torrino.Shared.Downloader;
using Torrino.Shared.Logging;
using Torrino.Shared.Web.Api;
using System;
using System.Text.RegularExpressions;
using System.Threading;

namespace Torrino.Shared.Player.UI
{
    public class SharedPinActivation : IDisposable
    {
        #region Declarations

        private const string UiErrorIncorrectCode = "Incorrect code, no results were returned by the server.";
        private const string UiErrorSiteStatus = "Your licence key is invalid, please contact your administrator.";
        private const string UiErrorHardwareInvalid = "Your hardware is invalid or your key has been used, please contact your administrator.";
        private Thread _processPinCodeThread;

        #endregion

        #region Dispose

        /// <summary>
        /// Aborts a background check still in progress.
        /// </summary>
        public void Dispose()
        {
            _processPinCodeThread?.Abort();
            _processPinCodeThread = null;
        }

        #endregion

        public string PinCode { get; set; }
        public string HardwareId { get; set; }
        public PlayerInfoCore PlayerInfo { get; set; }

        /// <summary>
        /// After a lookup this holds LicenceKeyStatus, or -1 when the pin was rejected. An
        /// exception leaves the last value in place.
        /// </summary>
        public int SiteStatus { get; set; }


        public delegate void ProgressCompleted(object sender, EventArgs e);
        public event ProgressCompleted ProgressCompletedEvent;

        private void OnProgressCompleted(EventArgs e)
        {
            // All three events are raised with a null sender.
            ProgressCompletedEvent?.Invoke(null, e);
        }

        public delegate void ProgressUpdated(object sender, ProgressEventArgs e);
        public event ProgressUpdated ProgressUpdatedEvent;

        private void OnProgressUpdated(ProgressEventArgs e)
        {
            ProgressUpdatedEvent?.Invoke(null, e);
        }

        public delegate void ProgressError(object sender, ProgressEventArgs e);
        public event ProgressError ProgressErrorEvent;

        private void OnProgressError(ProgressEventArgs e)
        {
            ProgressErrorEvent?.Invoke(null, e);
        }

        /// <summary>
        /// The id 02:00:00:00:00:00, in colon or dash form, or an empty id, is replaced by a random
        /// one. An exception is reported and also ends with a random id.
        /// </summary>
        public void HardwareChecks(string hardwareIdentifier)
        {
            try
            {
                HardwareId = hardwareIdentifier;

                //WINDOWS
                if (HardwareId == "02:00:00:00:00:00")
                {
                    HardwareId = GetRandomMacAddress();
                }

                // FIREOS
                if (HardwareId == "02-00-00-00-00-00")
                {
                    HardwareId = GetRandomMacAddress();
                }

                if (string.IsNullOrEmpty(HardwareId))
                {
                    HardwareId = GetRandomMacAddress();
                }
            }
            catch (Exception e)
            {
                OnProgressError(new ProgressEventArgs("Something went wrong.\n" + e.Message));
                HardwareId = GetRandomMacAddress();
            }
        }


        /// <summary>
        /// Checks the hardware id, then processes the pin entered by the user on a background thread
        /// </summary>
        /// <param name="pin"></param>
        /// <param name="hardware"></param>
        public void AsyncProcessPinCode(string pin, string hardware)
        {
            HardwareChecks(hardware);
            PinCode = pin;
            // Any earlier background check is aborted, so only the newest pin's check keeps
            // running.
            _processPinCodeThread?.Abort();
            _processPinCodeThread = new Thread(ProcessPinCode);
            _processPinCodeThread.Start();
            // Sleep(0) gives up the rest of this time slice so the new thread can begin.
            Thread.Sleep(0);
        }

        /// <summary>
        /// Checks the hardware id, then processes the pin entered by the user on the calling thread
        /// </summary>
        /// <param name="pin"></param>
        /// <param name="hardware"></param>
        public void SyncProcessPinCode(string pin, string hardware)
        {
            HardwareChecks(hardware);
            PinCode = pin;
            // Aborting any background check keeps it from reporting alongside this synchronous
            // one.
            _processPinCodeThread?.Abort();
            ProcessPinCode();
        }

        /// <summary>
        /// random.Next(15) yields 0 to 14, so every pair is 00 to 0E in hex. For example, draws 5,
        /// 12, 0, 14, 3, 7 give "05-0C-00-0E-03-07".
        /// </summary>
        private string GetRandomMacAddress()
        {
            var random = new Random();
            string mac1 = string.Format("{0:X2}", random.Next(15));
            string mac2 = string.Format("{0:X2}", random.Next(15));
            string mac3 = string.Format("{0:X2}", random.Next(15));
            string mac4 = string.Format("{0:X2}", random.Next(15));
            string mac5 = string.Format("{0:X2}", random.Next(15));
            string mac6 = string.Format("{0:X2}", random.Next(15));

            string buildMacAddress = mac1 + "-" + mac2 + "-" + mac3 + "-" + mac4 + "-" + mac5 + "-" + mac6;

            return buildMacAddress;
        }

        /// <summary>
        /// Every rejection logs, raises ProgressErrorEvent and sets SiteStatus to -1 before
        /// returning, so ProgressCompletedEvent fires only when all checks pass.
        /// </summary>
        private void ProcessPinCode()
        {
            try
            {
                LogWriter.WriteLine("Starting Login", LogMode.Information, SourceThread.Ui);

                var playerClient = new PlayerClient(DownloadPlayer.DownloaderSettings.Clone(), SourceThread.Player );

                PlayerInfo = playerClient.SearchPlayer(PinCode);

                OnProgressUpdated(new ProgressEventArgs("Checking results..."));

                if (PlayerInfo == null)
                {
                    LogWriter.WriteLine("No Results, record is null.", LogMode.Error, SourceThread.Ui);
                    OnProgressError(new ProgressEventArgs(UiErrorIncorrectCode));
                    SiteStatus = -1;
                    return;
                }

                LogWriter.WriteLine("Hardware Id " + HardwareId +  " IMS Id " + PlayerInfo.MacAddress, LogMode.Information, SourceThread.Ui);

                if (string.IsNullOrEmpty(PlayerInfo.MacAddress))
                {
                    LogWriter.WriteLine("IMS licence key has no hardware bound, authorising.", LogMode.Information,
                        SourceThread.Ui);
                    // An unbound record takes this device's id, so the hardware comparison below
                    // passes for it.
                    PlayerInfo.MacAddress = HardwareId;
                }

                // Any status below 3 passes; for example, 2 continues and 3 stops with
                // UiErrorSiteStatus. A non-numeric status throws in Convert.ToInt32 and ends in
                // the catch.
                SiteStatus = Convert.ToInt32(PlayerInfo.LicenceKeyStatus);
                //check site is active
                if (SiteStatus >= 3)
                {
                    LogWriter.WriteLine("IMS site status is " + SiteStatus, LogMode.Error, SourceThread.Ui);
                    OnProgressError(new ProgressEventArgs(UiErrorSiteStatus));
                    SiteStatus = -1;
                    return;
                }

                LogWriter.WriteLine("Hardware " + PlayerInfo.MacAddress, LogMode.Information, SourceThread.Ui);

                // Equality is exact, so "0A-..." against "0a-..." or "0A:..." counts as a
                // different device.
                if (!string.IsNullOrEmpty(PlayerInfo.MacAddress))
                {
                    //compare hardware
                    if (HardwareId != PlayerInfo.MacAddress)
                    {
                        LogWriter.WriteLine("Hardware Invalid.  " + HardwareId + " " + PlayerInfo.MacAddress, LogMode.Error, SourceThread.Ui);
                        OnProgressError(new ProgressEventArgs(UiErrorHardwareInvalid));
                        SiteStatus = -1;
                        return;
                    }
                }

                OnProgressCompleted(EventArgs.Empty);
            }
            catch (Exception e)
            {
                OnProgressError(new ProgressEventArgs("Something went wrong.\n" + e.Message));
            }
        }

        /// <summary>
        /// Replaces each \r\n, lone \r or lone \n with ", ", so "1 Main St\r\nTown" gives "1 Main
        /// St, Town". A failure such as null input is reported, and the input is returned
        /// unchanged.
        /// </summary>
        private string FormatAddress(string v)
        {
            try
            { 
                return Regex.Replace(v, @"\r\n?|\n", ", ");
            }
            catch (Exception e)
            {
                OnProgressError(new ProgressEventArgs("Something went wrong.\n" + e.Message));
                return v;
            }
        }
    }
}
