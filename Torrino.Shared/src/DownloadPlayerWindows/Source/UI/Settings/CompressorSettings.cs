/*
 * Lets the user pick a compressor preset, toggle the compressor, open its property page and save
 * it for the channel selected by DownloadPlayer.Index. Loading reads the stored index and flag
 * from that channel's settings. Changing the combo applies the preset to the primary player at
 * once, and Save writes the compressor file and then asks the channel to persist its settings.
 */
using System;
using System.Windows.Forms;

namespace DownloadPlayerWindows.Source.UI.Settings
{
    public partial class CompressorSettings : Form
    {
        public CompressorSettings()
        {
            InitializeComponent();
        }

        private void CompressorSettings_Load(object sender, EventArgs e)
        {
            try
            {
                cboPresets.Items.Clear();

                foreach (String item in Torrino.Shared.Video.DirectShowPlayer.CompressorPresets)
                    cboPresets.Items.Add(item);

                // A stored index of -1 or less means no preset was chosen.
                var index = Torrino.Shared.Player.DownloadPlayer.Channels[Torrino.Shared.Player.DownloadPlayer.Index].Settings.CompressorIndex;
                var enabled = Torrino.Shared.Player.DownloadPlayer.Channels[Torrino.Shared.Player.DownloadPlayer.Index].Settings.Compressor;

                if (index <= -1)
                {
                    cboPresets.Text = "";
                }
                else
                {
                    // Setting SelectedIndex fires cboPresets_SelectedIndexChanged, so loading also
                    // pushes the stored preset to the player. An index past the preset list throws
                    // and is logged.
                    cboPresets.SelectedIndex = index;
                }

                chkCompressor.Checked = enabled;

            }
            catch (Exception ex)
            {
                Torrino.Shared.Logging.LogWriter.WriteLine("CompressorSettings_Load " + ex.Message, Torrino.Shared.Logging.LogMode.Error, Torrino.Shared.Logging.SourceThread.Ui);
            }
        }

        private void btnCompressorShow_Click(object sender, EventArgs e)
        {
            // The cast yields null when the channel is not a NativePlayer, and the resulting
            // exception is caught and logged.
            try
            {
                (Torrino.Shared.Player.DownloadPlayer.Channels[Torrino.Shared.Player.DownloadPlayer.Index] as NativePlayer).PlayControl.GetCurrentPlayer(false).ShowCompressorPropeties(Handle);
            }
            catch (Exception ex)
            {
                Torrino.Shared.Logging.LogWriter.WriteLine("btnCompressorShow_Click " + ex.Message, Torrino.Shared.Logging.LogMode.Error, Torrino.Shared.Logging.SourceThread.Ui);
            }
        }

        private void btnCompressorSave_Click(object sender, EventArgs e)
        {
            try
            {
                (Torrino.Shared.Player.DownloadPlayer.Channels[Torrino.Shared.Player.DownloadPlayer.Index] as NativePlayer).PlayControl.GetCurrentPlayer(false).SaveCompressor(Torrino.Shared.Player.DownloadPlayer.GeneralSettings.SettingsPath + "Channel" + Torrino.Shared.Player.DownloadPlayer.Index + ".compressor");

                int index = 0;
                // An empty combo text is saved as -1, which the load step treats as no preset.
                if (String.IsNullOrEmpty(cboPresets.Text))
                {
                    index = -1;
                }
                else
                {
                    index = cboPresets.SelectedIndex;
                }

                Torrino.Shared.Player.DownloadPlayer.Channels[Torrino.Shared.Player.DownloadPlayer.Index].Settings.CompressorIndex = index;
                Torrino.Shared.Player.DownloadPlayer.Channels[Torrino.Shared.Player.DownloadPlayer.Index].Settings.Compressor = chkCompressor.Checked;

                // The index and flag above are only written to memory until this command asks the
                // channel to save its settings.
                Torrino.Shared.Player.DownloadPlayer.Channels[Torrino.Shared.Player.DownloadPlayer.Index].RequestCommand(Torrino.Shared.Player.PlayerCommands.SaveSettings);

            }
            catch (Exception ex)
            {
                Torrino.Shared.Logging.LogWriter.WriteLine("btnCompressorSave_Click " + ex.Message, Torrino.Shared.Logging.LogMode.Error, Torrino.Shared.Logging.SourceThread.Ui);
            }
        }

        private void cboPresets_SelectedIndexChanged(object sender, EventArgs e)
        {
            (Torrino.Shared.Player.DownloadPlayer.Channels[Torrino.Shared.Player.DownloadPlayer.Index] as NativePlayer).PlayControl.GetCurrentPlayer(false).SetCompressorIndex(cboPresets.SelectedIndex);
        }
    }
}
