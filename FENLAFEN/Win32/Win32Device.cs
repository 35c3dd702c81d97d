/*
 * Gathers the Win32 calls, constants and structures for finding devices through SetupDi, opening
 * them with CreateFile, reading them with overlapped I/O, and registering for device
 * notifications. The structures use sequential layout so they marshal field by field in declared
 * order. Win32DeviceHelper adds one routine that turns a device interface into its device path
 * string using the two-call pattern of SetupDiGetDeviceInterfaceDetail: once for the size, once
 * for the data.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace FENLAFEN.Win32
{
    /// <summary>
    /// The kernel32, setupapi and user32 declarations, constants and structures that Win32HID and
    /// PPHIDDevice use.
    /// </summary>
    internal class Win32Device
    {
        /// <summary>
        /// The Win32 values of the same names: access rights for CreateFile's dwDesiredAccess.
        /// </summary>
        internal const uint GENERIC_READ = 0x80000000;
        internal const uint GENERIC_WRITE = 0x40000000;
        internal const uint MAXIMUM_ALLOWED = 0x02000000;
        /// <summary>
        /// Shares its value with GENERIC_WRITE without clash, since this one goes in
        /// dwFlagsAndAttributes and GENERIC_WRITE in dwDesiredAccess.
        /// </summary>
        internal const uint FILE_FLAG_OVERLAPPED = 0x40000000;
        /// <summary>
        /// On an overlapped handle, ReadFile returning false with this last error means the read
        /// was queued; GetOverlappedResult then finishes it or CancelIo drops it.
        /// </summary>
        internal const int ERROR_IO_PENDING = 997;
        internal const uint IOCTL_SET_NUM_DEVICE_INPUT_BUFFERS = 0x000B01A4;
        internal const int DBT_DEVTYP_DEVICEINTERFACE = 5;
        internal const uint DEVICE_NOTIFY_WINDOW_HANDLE = 0;
        /// <summary>
        /// What CreateFile and SetupDiGetClassDevs return on failure, so their results are compared
        /// with this rather than IntPtr.Zero.
        /// </summary>
        internal static readonly IntPtr InvalidHandleValue = new IntPtr(-1);

        /// <summary>
        /// Size must hold Marshal.SizeOf of this struct before SetupDiEnumDeviceInterfaces fills
        /// it; Reserved is an IntPtr, so that size follows the process bitness.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct DeviceInterfaceData
        {
            internal int Size;
            internal Guid InterfaceClassGuid;
            internal int Flags;
            internal IntPtr Reserved;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct DevInfoData
        {
            internal uint Size;
            internal Guid ClassGuid;
            internal uint DevInst;
            internal IntPtr Reserved;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct DevPropKey
        {
            internal Guid fmtid;
            internal uint pid;
        }

        /// <summary>
        /// A class rather than a struct, so RegisterDeviceNotification receives a pointer to it
        /// without ref; Name is marshaled inline as 256 characters.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal class DeviceBroadcastInterface
        {
            internal int Size;
            internal int DeviceType;
            internal int Reserved;
            internal Guid ClassGuid;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            internal string Name;
        }

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        internal static extern IntPtr CreateFile(string lpFileName, uint dwDesiredAccess, uint dwShareMode, IntPtr lpSecurityAttributes, uint dwCreationDisposition, uint dwFlagsAndAttributes, IntPtr hTemplateFile);

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool CloseHandle(IntPtr hObject);

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool DeviceIoControl(IntPtr hDevice, uint dwIoControlCode, ref uint lpInBuffer, int nInBufferSize, IntPtr lpOutBuffer, int nOutBufferSize, out uint lpBytesReturned, IntPtr lpOverlapped);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        internal static extern IntPtr CreateEvent(IntPtr lpEventAttributes, bool bManualReset, bool bInitialState, string lpName);

        /// <summary>
        /// lpBuffer is marked [Out] so the bytes the native call writes are copied back into the
        /// managed array.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool ReadFile(IntPtr hFile, [Out] byte[] lpBuffer, int nNumberOfBytesToRead, ref int lpNumberOfBytesRead, ref NativeOverlapped lpOverlapped);

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool GetOverlappedResult(IntPtr hFile, ref NativeOverlapped lpOverlapped, out int lpNumberOfBytesTransferred, bool bWait);

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool CancelIo(IntPtr hFile);

        [DllImport("setupapi.dll", SetLastError = true, CharSet = CharSet.Auto)]
        internal static extern IntPtr SetupDiGetClassDevs(ref Guid ClassGuid, string Enumerator, IntPtr hwndParent, uint Flags);

        [DllImport("setupapi.dll", SetLastError = true)]
        internal static extern bool SetupDiEnumDeviceInterfaces(IntPtr DeviceInfoSet, uint DeviceInfoData, ref Guid InterfaceClassGuid, uint MemberIndex, ref DeviceInterfaceData DeviceInterfaceData);

        [DllImport("setupapi.dll", SetLastError = true)]
        internal static extern bool SetupDiEnumDeviceInfo(IntPtr DeviceInfoSet, uint MemberIndex, ref DevInfoData DeviceInfoData);

        [DllImport("setupapi.dll", SetLastError = true, CharSet = CharSet.Auto)]
        internal static extern bool SetupDiGetDeviceInterfaceDetail(IntPtr DeviceInfoSet, ref DeviceInterfaceData DeviceInterfaceData, IntPtr DeviceInterfaceDetailData, int DeviceInterfaceDetailDataSize, out int RequiredSize, IntPtr DeviceInfoData);

        /// <summary>
        /// The wide entry point, declared without CharSet because the property value comes back as
        /// raw bytes in PropertyBuffer.
        /// </summary>
        [DllImport("setupapi.dll", SetLastError = true)]
        internal static extern bool SetupDiGetDevicePropertyW(IntPtr DeviceInfoSet, ref DevInfoData DeviceInfoData, ref DevPropKey PropertyKey, ref uint PropertyType, byte[] PropertyBuffer, uint PropertyBufferSize, ref uint RequiredSize, uint Flags);

        [DllImport("setupapi.dll", SetLastError = true)]
        internal static extern bool SetupDiDestroyDeviceInfoList(IntPtr DeviceInfoSet);

        [DllImport("user32.dll", SetLastError = true)]
        internal static extern IntPtr RegisterDeviceNotification(IntPtr hRecipient, DeviceBroadcastInterface NotificationFilter, uint Flags);

        [DllImport("user32.dll", SetLastError = true)]
        internal static extern bool UnregisterDeviceNotification(IntPtr hHandle);
    }

    internal static class Win32DeviceHelper
    {
        /// <summary>The device path of one interface of a device information set.</summary>
        internal static string GetDevicePath(IntPtr hInfoSet, ref Win32Device.DeviceInterfaceData oInterface)
        {
            // The first call passes no buffer and only reports the needed size through
            // nRequiredSize; its false return is expected and ignored.
            int nRequiredSize;
            Win32Device.SetupDiGetDeviceInterfaceDetail(hInfoSet, ref oInterface, IntPtr.Zero, 0, out nRequiredSize, IntPtr.Zero);
            // An unmanaged buffer of the reported size, since the detail structure ends in a
            // variable-length path.
            IntPtr detail = Marshal.AllocHGlobal(nRequiredSize);
            try
            {
                // SP_DEVICE_INTERFACE_DETAIL_DATA: cbSize, then the path
                Marshal.WriteInt32(detail, IntPtr.Size == 8 ? 8 : 4 + Marshal.SystemDefaultCharSize);
                // The cbSize written above is the structure's fixed size, not the buffer's: 8 on
                // 64-bit, else 4 plus one character, which is 6 with 2-byte characters; the
                // ternary binds last, so the sum applies only to 32-bit. The path starts right
                // after the 4-byte cbSize on either bitness, and a failed call yields an empty
                // string.
                if (Win32Device.SetupDiGetDeviceInterfaceDetail(hInfoSet, ref oInterface, detail, nRequiredSize, out nRequiredSize, IntPtr.Zero))
                    return Marshal.PtrToStringAuto(IntPtr.Add(detail, 4));
                return string.Empty;
            }
            finally
            {
                // Freed in finally, so the buffer is released on the failure return and if a call
                // throws.
                Marshal.FreeHGlobal(detail);
            }
        }
    }
}
