/*
 * Reads the monitors from Screen.AllScreens to build channel allocation records, fill combo boxes,
 * describe one screen, and draw preview panels of the current or a proposed layout. GetScreens and
 * the combo listings number screens from 1 in AllScreens order and reserve slot 0 for a
 * placeholder or custom entry. ScreenProperties and GetScreen index AllScreens from 0. The
 * listing, description and drawing methods log failures under SourceThread.MediaPlayer rather than
 * throwing; GetScreens and GetScreen have no such guard.
 */
using Torrino.Shared.Logging;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace Torrino.Shared.Video
{
    public class VisualScreen
    {
        /// <summary>
        /// Returns one VideoOutput per monitor after a leading placeholder with Index -1, zero
        /// size, both flags set and nothing allocated. Screen numbers start at 1 and are compared
        /// with each channel's Settings.ScreenIndex. For example, two monitors and a channel at
        /// position 1 with ScreenIndex 2 and HasAudio give Index 1 unallocated and Index 2 with
        /// Allocated 1 and HasAudio true.
        /// </summary>
        public List<VideoOutput> GetScreens(List<Torrino.Shared.Player.App.SharedPlayerChannel> channels)
        {
            List<VideoOutput> videoOutputs = new List<VideoOutput>() {
                new VideoOutput() { Index = -1, Height = 0, Width = 0, Allocated = 0, HasAudio = true, HasVideo = true }
            };
            
            int count = 1;
            

            foreach (Screen s in Screen.AllScreens)
            {
                int allocated = 0;
                bool local_HasAudio = false;
                bool local_HasVideo = false;
                // The loop starts at 1, so the channel at position 0 never counts toward
                // allocation. The audio and video flags are set if any channel that uses this
                // screen has them. A screen no channel uses has neither.
                for (int c = 1; c < channels.Count; c++)
                {
                    var channel = channels[c];
                    if (channel.Settings.ScreenIndex == count)
                    {
                        allocated = 1;
                        local_HasAudio |= channel.Settings.HasAudio;
                        local_HasVideo |= channel.Settings.HasVideo;
                    }
                }
                videoOutputs.Add(new VideoOutput() { Index = count, Height = s.Bounds.Height, Width = s.Bounds.Width, Allocated = allocated, HasAudio = local_HasAudio, HasVideo = local_HasVideo });
                
                count++;
            }
            return videoOutputs;
        }
        /// <summary>
        /// Item 0 is "&lt;custom&gt;", so combo index n selects screen n, shown with its full
        /// Bounds size. A "Virtual Screen" entry follows the monitors only when customSize has both
        /// dimensions non-zero.
        /// </summary>
        public  void ListScreens(ComboBox combo, Size customSize)
        {
            try
            {
                combo.Items.Clear();
                combo.Items.Add("<custom>");
                int count = 1;
                foreach (Screen s in Screen.AllScreens)
                {
                    combo.Items.Add("Screen " + count.ToString() + " - " + s.Bounds.Width.ToString() + "x" + s.Bounds.Height.ToString());
                    count++;
                }
                if (customSize.Height != 0 && customSize.Width != 0)
                {
                    combo.Items.Add("Virtual Screen " + customSize.Width.ToString() + "x" + customSize.Height.ToString());
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(ex.Message, LogMode.Error, SourceThread.MediaPlayer);
            }
        }

        /// <summary>
        /// Lists each monitor's working-area origin. There is no leading custom entry, so combo
        /// index n here is screen n + 1.
        /// </summary>
        public void ListLocations(ComboBox combo)
        {
            try
            {
                combo.Items.Clear();
                int count = 1;
                foreach (Screen s in Screen.AllScreens)
                {
                    combo.Items.Add("Screen " + count.ToString() + " - " + s.WorkingArea.Location.X.ToString()+"x"+s.WorkingArea.Location.Y.ToString());
                    count++;
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(ex.Message, LogMode.Error, SourceThread.MediaPlayer);
            }
        }

        /// <summary>
        /// screenNumber is a zero-based AllScreens index: with two monitors, 0 and 1 are described,
        /// and 2 or more returns the custom text. The values come from WorkingArea, which excludes
        /// areas such as the taskbar. A negative number fails the indexing, and the catch returns
        /// an empty string.
        /// </summary>
        public string ScreenProperties(int screenNumber)
        {
            try
            {
                if (screenNumber <= Screen.AllScreens.GetUpperBound(0))
                {
                    Screen s = Screen.AllScreens[screenNumber];
                    string info = "";
                    info += "Resolution:    " + s.WorkingArea.Width.ToString() + "x" + s.WorkingArea.Height.ToString() + "\n";
                    info += "Location  :    " + s.WorkingArea.X.ToString() + "x" + s.WorkingArea.Y.ToString();
                    return info;
                }
                else
                {
                    return "Custom Screen or Video Wall";
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(ex.Message, LogMode.Error, SourceThread.MediaPlayer);
                return "";
            }
        }

        /// <summary>
        /// The index is zero-based and unchecked, so an index outside AllScreens throws
        /// IndexOutOfRangeException to the caller.
        /// </summary>
        public Screen GetScreen(int screenIndex)
        {
            return Screen.AllScreens[screenIndex];
        }

        /// <summary>
        /// Rebuilds screenContainer with one blue box per monitor. Each box is sized and placed by
        /// VisualScene's TransformSize and TransformLocation from the screen's working area, the
        /// summed width and height of all screen bounds, and the container size.
        /// </summary>
        public void DrawScreenSetup(int channelIndex, Panel screenContainer)
        {
            try
            {
                int virtualWidth = 0;
                int virtualHeight = 0;
                VisualScene mathScene = new VisualScene();
                screenContainer.Controls.Clear();
                //
                // Figure out total resolution
                //
                foreach (Screen s in Screen.AllScreens)
                {
                    virtualWidth += s.Bounds.Width;
                    virtualHeight += s.Bounds.Height;
                }
                foreach (Screen s in Screen.AllScreens)
                {
                    PictureBox box = new PictureBox()
                    {
                        BackColor = Color.Blue,
                        Size = mathScene.TransformSize(channelIndex, s.WorkingArea.Size, new Size(virtualWidth, virtualHeight), screenContainer.Size),
                        Location = mathScene.TransformLocation(channelIndex, s.WorkingArea.Location, new Size(virtualWidth, virtualHeight), screenContainer.Size),
                        BorderStyle = BorderStyle.Fixed3D
                    };
                    // Each box holds a docked, centred label with the device name, bounds size and
                    // origin.
                    Label lbl = new Label();
                    box.Controls.Add(lbl);
                    lbl.Text = s.DeviceName + "\\nResolution: " + s.Bounds.Width.ToString() + "x" + s.Bounds.Height.ToString() + "\\nLocation:   " + s.Bounds.X.ToString() + "x" + s.Bounds.Y.ToString();
                    lbl.BackColor = Color.Transparent;
                    lbl.Dock = DockStyle.Fill;
                    lbl.TextAlign = ContentAlignment.MiddleCenter;
                    lbl.Font = new System.Drawing.Font("Arial", 11F);
                    lbl.ForeColor = Color.WhiteSmoke;
                    screenContainer.Controls.Add(box);
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(ex.Message, LogMode.Error, SourceThread.MediaPlayer);
            }
        }
        /// <summary>
        /// Draws a columns-by-rows grid of placeholder boxes, independent of the attached monitors.
        /// Cell size is the container size divided by count + 2, and the loops start at 1, which
        /// leaves one empty cell on every side. An 800x600 panel with 4 columns and 2 rows gives
        /// 133x150 cells at x 133 to 532 and y 150 and 300. A count of -2 divides by zero, which
        /// the catch logs.
        /// </summary>
        public void DrawProposedSetup(Panel screenContainer, int columns, int rows)
        {
            int virtualWidth = 0;
            int virtualHeight = 0;

            try
            {
                VisualScene mathScene = new VisualScene();
                screenContainer.Controls.Clear();
                //
                // Figure out total resolution
                //
                foreach (Screen s in Screen.AllScreens)
                {
                    virtualWidth += s.WorkingArea.Width;
                    virtualHeight += s.WorkingArea.Height;
                }
                int height = screenContainer.Height / (rows + 2);
                int width = screenContainer.Width /(columns + 2);
                
                for(int column = 1; column < columns + 1; column++)
                {
                    for (int row = 1; row < rows + 1; row++ )
                    {
                        PictureBox box = new PictureBox()
                        {
                            BackColor = Color.Blue,
                            Size = new Size(width, height),
                            Location = new Point(column * width, row * height),
                            BorderStyle = BorderStyle.Fixed3D
                        };
                        Label lbl = new Label();
                        box.Controls.Add(lbl);
                        lbl.Text = "Screen\\n" + column.ToString() + " " + row.ToString();
                        lbl.BackColor = Color.Transparent;
                        lbl.Dock = DockStyle.Fill;
                        lbl.TextAlign = ContentAlignment.MiddleCenter;
                        lbl.Font = new System.Drawing.Font("Arial", 11F);
                        lbl.ForeColor = Color.WhiteSmoke;
                        screenContainer.Controls.Add(box);
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteLine(ex.Message, LogMode.Error, SourceThread.MediaPlayer);
            }
        }
    }
}
