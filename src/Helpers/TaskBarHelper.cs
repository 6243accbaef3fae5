using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace DradaTra.Helpers
{
    /// <summary>
    /// Flashes the window's taskbar button until the call is taken (user32 FlashWindowEx).
    /// </summary>
    public static class TaskBarHelper
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct FLASHWINFO
        {
            public uint cbSize;
            public IntPtr hwnd;
            public uint dwFlags;
            public uint uCount;
            public uint dwTimeout;
        }

        private const uint FLASHW_STOP = 0;
        private const uint FLASHW_ALL = 3;
        private const uint FLASHW_TIMERNOFG = 12;

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool FlashWindowEx(ref FLASHWINFO pwfi);

        private static IntPtr flashingWindow = IntPtr.Zero;

        public static void FlashWindow(Window window)
        {
            flashingWindow = new WindowInteropHelper(window).Handle;
            Flash(flashingWindow, FLASHW_ALL | FLASHW_TIMERNOFG);
        }

        public static void StopFlashingWindow()
        {
            if (flashingWindow == IntPtr.Zero) return;
            Flash(flashingWindow, FLASHW_STOP);
            flashingWindow = IntPtr.Zero;
        }

        private static void Flash(IntPtr handle, uint flags)
        {
            var info = new FLASHWINFO { hwnd = handle, dwFlags = flags, uCount = uint.MaxValue };
            info.cbSize = (uint)Marshal.SizeOf(info);
            FlashWindowEx(ref info);
        }
    }
}
