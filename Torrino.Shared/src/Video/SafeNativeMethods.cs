using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Torrino.Shared.Video
{
    /// <summary>
    /// Windows calls of the display and DirectShow code (user32, oleaut32).
    /// </summary>
    internal static class SafeNativeMethods
    {
        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetCursorPos(int x, int y);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("oleaut32.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
        public static extern int OleCreatePropertyFrame(IntPtr hwndOwner, int x, int y, string lpszCaption, int cObjects,
            [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Interface)] object[] ppUnk,
            int cPages, IntPtr pPageClsID, int lcid, int dwReserved, IntPtr pvReserved);

        /// <summary>
        /// Hides the mouse cursor over the application's windows when hide is set (callers pass
        /// DownloadPlayer.ModeHideCursor), and shows it otherwise.
        /// </summary>
        public static void ShowHideCursor(bool hide)
        {
            if (hide) Cursor.Hide();
            else Cursor.Show();
        }
    }
}
