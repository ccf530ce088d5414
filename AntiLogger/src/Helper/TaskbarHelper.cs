using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace AntiLogger.Helper
{
    /// <summary>Flashes a window's taskbar button.</summary>
    public static class TaskbarHelper
    {
        private const uint FLASHW_STOP = 0;
        private const uint FLASHW_ALL = 3;
        /// <summary>
        /// With FLASHW_TIMERNOFG the flashing goes on past count until the window comes to the
        /// foreground.
        /// </summary>
        private const uint FLASHW_TIMERNOFG = 12;

        [StructLayout(LayoutKind.Sequential)]
        private struct FLASHWINFO
        {
            public uint cbSize;
            public IntPtr hwnd;
            public uint dwFlags;
            public uint uCount;
            public uint dwTimeout;
        }

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool FlashWindowEx(ref FLASHWINFO pwfi);

        /// <summary>Flashes the button count times, and on until the window comes to the front.</summary>
        public static void FlashWindow(Window window, int count)
        {
            Flash(window, FLASHW_ALL | FLASHW_TIMERNOFG, (uint)count);
        }

        public static void StopFlashingWindow(Window window)
        {
            Flash(window, FLASHW_STOP, 0);
        }

        private static void Flash(Window window, uint flags, uint count)
        {
            // A dwTimeout of 0 makes the system use the cursor blink rate as the flash rate.
            var info = new FLASHWINFO
            {
                hwnd = new WindowInteropHelper(window).Handle,
                dwFlags = flags,
                uCount = count,
                dwTimeout = 0
            };
            // FlashWindowEx reads cbSize to learn the structure's size, so it must hold the
            // marshalled size of this struct, not 0.
            info.cbSize = (uint)Marshal.SizeOf(info);
            FlashWindowEx(ref info);
        }
    }
}
