/*
 * Reads the current mode of the primary display and applies a new mode to a display picked by
 * adapter index, both through P/Invoke into user32. Every read and change starts from the DEVMODE
 * that EnumDisplaySettings fills for the settings in use. SetDisplaySettings therefore changes
 * only the fields it marks in dmFields, and the driver keeps the rest. DeviceName turns an adapter
 * index into the name the settings calls take, and a null name stands for the primary display. No
 * state is kept between calls, and a failed read or change surfaces as InvalidOperationException.
 */
using System;
using System.Runtime.InteropServices;

namespace Torrino.Shared.Video
{
    /// <summary>
    /// Reads and changes the mode of a display through the Windows display settings calls
    /// (user32 EnumDisplaySettings, ChangeDisplaySettingsEx).
    /// </summary>
    public static class DisplayManager
    {
        /// <summary>
        /// Passed as the mode number, it asks EnumDisplaySettings for the mode in use rather than
        /// an entry from the list of supported modes.
        /// </summary>
        private const int EnumCurrentSettings = -1;
        /// <summary>
        /// With this flag the new mode is applied at once and also written to the registry, so it
        /// is kept beyond the current session.
        /// </summary>
        private const int CdsUpdateRegistry = 0x01;
        private const int DispChangeSuccessful = 0;
        /// <summary>
        /// Bits for dmFields. Each one tells the change call to read one DEVMODE field, and fields
        /// without a bit are ignored.
        /// </summary>
        private const int DmBitsPerPel = 0x40000;
        private const int DmPelsWidth = 0x80000;
        private const int DmPelsHeight = 0x100000;
        private const int DmDisplayFrequency = 0x400000;
        private const int DmDisplayOrientation = 0x80;

        /// <summary>
        /// Field order and sizes must match the ANSI DEVMODE as user32 lays it out, because the
        /// struct is marshalled by ref. The two 32-char names are fixed inline buffers.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private struct DevMode
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string dmDeviceName;
            public short dmSpecVersion;
            public short dmDriverVersion;
            public short dmSize;
            public short dmDriverExtra;
            public int dmFields;
            public int dmPositionX;
            public int dmPositionY;
            public int dmDisplayOrientation;
            public int dmDisplayFixedOutput;
            public short dmColor;
            public short dmDuplex;
            public short dmYResolution;
            public short dmTTOption;
            public short dmCollate;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string dmFormName;
            public short dmLogPixels;
            public int dmBitsPerPel;
            public int dmPelsWidth;
            public int dmPelsHeight;
            public int dmDisplayFlags;
            public int dmDisplayFrequency;
            public int dmICMMethod;
            public int dmICMIntent;
            public int dmMediaType;
            public int dmDitherType;
            public int dmReserved1;
            public int dmReserved2;
            public int dmPanningWidth;
            public int dmPanningHeight;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private struct DisplayDevice
        {
            /// <summary>
            /// Must be set to the marshalled size of this struct before EnumDisplayDevices is
            /// called, as DeviceName does.
            /// </summary>
            public int cb;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string DeviceName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string DeviceString;
            public int StateFlags;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string DeviceID;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string DeviceKey;
        }

        [DllImport("user32.dll", CharSet = CharSet.Ansi)]
        private static extern bool EnumDisplaySettings(string deviceName, int modeNum, ref DevMode devMode);

        [DllImport("user32.dll", CharSet = CharSet.Ansi)]
        private static extern int ChangeDisplaySettingsEx(string deviceName, ref DevMode devMode, IntPtr hwnd, int flags, IntPtr param);

        [DllImport("user32.dll", CharSet = CharSet.Ansi)]
        private static extern bool EnumDisplayDevices(string device, int devNum, ref DisplayDevice displayDevice, int flags);

        private static string DeviceName(int index)
        {
            var device = new DisplayDevice { cb = Marshal.SizeOf(typeof(DisplayDevice)) };
            // A null first argument lists display adapters. An index past the last adapter makes
            // the call return false, so the method gives null.
            return EnumDisplayDevices(null, index, ref device, 0) ? device.DeviceName : null;
        }

        private static DevMode Current(string deviceName)
        {
            // dmSize tells the API how large the caller's struct is. dmDriverExtra stays 0, so no
            // driver-private bytes are expected after it.
            var mode = new DevMode { dmSize = (short)Marshal.SizeOf(typeof(DevMode)) };
            if (!EnumDisplaySettings(deviceName, EnumCurrentSettings, ref mode))
                throw new InvalidOperationException("EnumDisplaySettings failed for " + (deviceName ?? "the primary display"));
            return mode;
        }

        /// <summary>
        /// The mode of the primary display.
        /// </summary>
        public static DisplaySettings GetCurrentSettings()
        {
            // Always reads the primary display, and Index in the result is left at its default.
            var mode = Current(null);
            return new DisplaySettings
            {
                Width = mode.dmPelsWidth,
                Height = mode.dmPelsHeight,
                BitCount = mode.dmBitsPerPel,
                Frequency = mode.dmDisplayFrequency,
                Orientation = (Orientation)mode.dmDisplayOrientation
            };
        }

        /// <summary>
        /// Sets the display at settings.Index to the given size, depth, frequency and orientation;
        /// zero values keep what the display has.
        /// </summary>
        public static void SetDisplaySettings(DisplaySettings settings)
        {
            // An index with no adapter gives a null name, and the read and change below then go to
            // the primary display.
            var deviceName = DeviceName(settings.Index);
            // Starting from the current mode keeps every field this method does not set, such as
            // position, as the driver reported it.
            var mode = Current(deviceName);
            // Plain assignment drops the field bits the read reported, so only orientation and the
            // fields flagged below are applied. Orientation is always sent, even when settings
            // left it at its default.
            mode.dmFields = DmDisplayOrientation;
            mode.dmDisplayOrientation = (int)settings.Orientation;
            // Size changes only when both values are non-zero, so Width 1920 with Height 0 leaves
            // the resolution as it was.
            if (settings.Width != 0 && settings.Height != 0)
            {
                mode.dmPelsWidth = settings.Width;
                mode.dmPelsHeight = settings.Height;
                mode.dmFields |= DmPelsWidth | DmPelsHeight;
            }
            if (settings.BitCount != 0)
            {
                mode.dmBitsPerPel = settings.BitCount;
                mode.dmFields |= DmBitsPerPel;
            }
            if (settings.Frequency != 0)
            {
                mode.dmDisplayFrequency = settings.Frequency;
                mode.dmFields |= DmDisplayFrequency;
            }
            var result = ChangeDisplaySettingsEx(deviceName, ref mode, IntPtr.Zero, CdsUpdateRegistry, IntPtr.Zero);
            // Any code other than 0 throws. This includes positive codes such as
            // DISP_CHANGE_RESTART (1), which reports that the change needs a restart.
            if (result != DispChangeSuccessful)
                throw new InvalidOperationException("ChangeDisplaySettingsEx failed with " + result);
        }
    }
}
