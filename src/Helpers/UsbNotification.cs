using System;
using System.Runtime.InteropServices;

namespace DradaTra.Helpers
{
    /// <summary>
    /// Asks Windows to send the window WM_DEVICECHANGE when a USB device (a headset) comes or goes.
    /// </summary>
    public static class UsbNotification
    {
        private const int DBT_DEVTYP_DEVICEINTERFACE = 5;
        private static readonly Guid GUID_DEVINTERFACE_USB_DEVICE = new Guid("A5DCBF10-6530-11D2-901F-00C04FB951ED");

        [StructLayout(LayoutKind.Sequential)]
        private struct DEV_BROADCAST_DEVICEINTERFACE
        {
            public int DeviceSize;
            public int DeviceType;
            public int Reserved;
            public Guid ClassGuid;
            public short Name;
        }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr RegisterDeviceNotification(IntPtr recipient, IntPtr notificationFilter, int flags);

        private static IntPtr notificationHandle;

        public static void RegisterUsbDeviceNotification(IntPtr windowHandle)
        {
            var filter = new DEV_BROADCAST_DEVICEINTERFACE
            {
                DeviceType = DBT_DEVTYP_DEVICEINTERFACE,
                ClassGuid = GUID_DEVINTERFACE_USB_DEVICE
            };
            filter.DeviceSize = Marshal.SizeOf(filter);
            IntPtr buffer = Marshal.AllocHGlobal(filter.DeviceSize);
            Marshal.StructureToPtr(filter, buffer, true);
            notificationHandle = RegisterDeviceNotification(windowHandle, buffer, 0);
            Marshal.FreeHGlobal(buffer);
        }
    }
}
