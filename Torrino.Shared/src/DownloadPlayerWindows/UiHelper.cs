using System.Drawing;
using System.Windows.Forms;
using Torrino.Shared.Drawing;

namespace DownloadPlayerWindows {
    /// <summary>
    /// Applies the player skin to Windows Forms controls.
    /// </summary>
    public static class UiHelper {
        public static Color UiFromSkinColor(SkinColor color) {
            return Color.FromArgb(color.Alpha, color.Red, color.Green, color.Blue);
        }

        /// <summary>
        /// Sets the text colour and the font family, keeping the control's font size and style.
        /// </summary>
        public static void SkinControl(Control control, Color foreColor, string fontName) {
            control.ForeColor = foreColor;
            if (!string.IsNullOrEmpty(fontName)) {
                control.Font = new Font(fontName, control.Font.Size, control.Font.Style);
            }
        }
    }
}
