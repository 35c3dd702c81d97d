/*
 * Declares the hid.dll functions, structures and enums used to open HID devices, read their
 * capabilities, exchange feature and output reports and read their descriptive strings. It also
 * has helpers for device-change notifications and for the HID interface class GUID. It derives
 * from Win32Device, whose members, such as RegisterDeviceNotification and
 * DBT_DEVTYP_DEVICEINTERFACE, are used here and in subclasses without qualification.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace FENLAFEN.Win32
{
    internal class Win32HID : Win32Device
    {
        /// <summary>
        /// Status returned by the HidP_ functions on success; they return an int status code rather
        /// than a bool.
        /// </summary>
        internal const int HIDP_STATUS_SUCCESS = 0x110000;

        /// <summary>
        /// Gives the interface class GUID for HID devices, which is used to enumerate them and to
        /// register for their arrival and removal notifications.
        /// </summary>
        [DllImport("hid.dll", SetLastError = true)]
        internal static extern void HidD_GetHidGuid(out Guid gHid);

        /// <summary>
        /// Preparsed data allocated by HidD_GetPreparsedData must be released with
        /// HidD_FreePreparsedData once the caller is done with it.
        /// </summary>
        [DllImport("hid.dll", SetLastError = true)]
        internal static extern bool HidD_GetPreparsedData(IntPtr hFile, out IntPtr lpData);

        [DllImport("hid.dll", SetLastError = true)]
        internal static extern bool HidD_FreePreparsedData(IntPtr pData);

        /// <summary>
        /// Fills HidCaps from preparsed data; the int result is an HidP status that can be compared
        /// with HIDP_STATUS_SUCCESS.
        /// </summary>
        [DllImport("hid.dll", SetLastError = true)]
        internal static extern int HidP_GetCaps(IntPtr lpData, out HidCaps oCaps);

        /// <summary>
        /// SizeParamIndex is zero-based, so 4 tells the marshaler that the report array is
        /// reportLength elements long.
        /// </summary>
        [DllImport("hid.dll", SetLastError = true)]
        internal static extern int HidP_InitializeReportForID(HIDP_REPORT_TYPE reportType, byte reportID, IntPtr preparsedData, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 4)] byte[] report, int reportLength);

        /// <summary>
        /// dataLength is passed by reference because the call reads it as the number of entries in
        /// dataList and writes back how many were set; SizeParamIndex 5 again points at
        /// reportLength.
        /// </summary>
        [DllImport("hid.dll", SetLastError = true)]
        internal static extern int HidP_SetData(HIDP_REPORT_TYPE reportType, [In, Out] HIDP_DATA[] dataList, ref int dataLength, IntPtr preparsedData, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 5)] byte[] report, int reportLength);

        /// <summary>
        /// The buffer's first byte is the report ID, and its length should match the matching
        /// report length from HidCaps.
        /// </summary>
        [DllImport("hid.dll", SetLastError = true)]
        internal static extern bool HidD_SetFeature(IntPtr hDevice, byte[] lpReportBuffer, int reportBufferLength);

        [DllImport("hid.dll", SetLastError = true)]
        internal static extern bool HidD_SetOutputReport(IntPtr hDevice, byte[] lpReportBuffer, int reportBufferLength);

        [DllImport("hid.dll", SetLastError = true)]
        internal static extern bool HidD_GetFeature(IntPtr hDevice, byte[] lpReportBuffer, int reportBufferLength);

        /// <summary>
        /// Each string query writes a null-terminated wide string into the StringBuilder and
        /// returns false if the device has no such string or the call fails.
        /// </summary>
        [DllImport("hid.dll", SetLastError = true)]
        internal static extern bool HidD_GetProductString(IntPtr hFile, [MarshalAs(UnmanagedType.LPWStr)]StringBuilder s, int sLength);

        [DllImport("hid.dll", SetLastError = true)]
        internal static extern bool HidD_GetManufacturerString(IntPtr hFile, [MarshalAs(UnmanagedType.LPWStr)]StringBuilder s, int sLength);

        [DllImport("hid.dll", SetLastError = true)]
        internal static extern bool HidD_GetPhysicalDescriptor(IntPtr hFile, [MarshalAs(UnmanagedType.LPWStr)]StringBuilder s, int sLength);

        [DllImport("hid.dll", SetLastError = true)]
        internal static extern bool HidD_GetSerialNumberString(IntPtr hFile, [MarshalAs(UnmanagedType.LPWStr)]StringBuilder s, int sLength);

        [DllImport("hid.dll", SetLastError = true)]
        internal static extern bool HidD_GetIndexedString(IntPtr hFile, int StringIndex, [MarshalAs(UnmanagedType.LPWStr)]StringBuilder s, int sLength);

        [DllImport("hid.dll", SetLastError = true)]
        internal static extern bool HidD_GetAttributes(IntPtr DeviceObject, ref HIDD_ATTRIBUTES Attributes);

        /// <summary>
        /// Builds a device-interface broadcast filter for the given class GUID and registers the
        /// window to receive device-change messages for that class; pass the returned handle to
        /// UnregisterForUsbEvents.
        /// </summary>
        internal static IntPtr RegisterForUsbEvents(IntPtr hWnd, Guid gClass)
        {
            var dbi = new DeviceBroadcastInterface();
            // The native call reads Size to tell which broadcast structure it was given, so it
            // must hold the marshaled size.
            dbi.Size = Marshal.SizeOf(dbi);
            dbi.ClassGuid = gClass;
            dbi.DeviceType = DBT_DEVTYP_DEVICEINTERFACE;
            dbi.Reserved = 0;
            return RegisterDeviceNotification(hWnd, dbi, DEVICE_NOTIFY_WINDOW_HANDLE);
        }

        internal static bool UnregisterForUsbEvents(IntPtr hHandle)
        {
            return UnregisterDeviceNotification(hHandle);
        }

        /// <summary>
        /// Queries hid.dll again on every get rather than storing the GUID.
        /// </summary>
        internal static Guid HIDGuid
        {
            get
            {
                Guid gHid;
                HidD_GetHidGuid(out gHid);
                return gHid;
            }
        }

        /// <summary>
        /// Before HidD_GetAttributes is called, Size must be set to the marshaled size of this
        /// struct. The IDs are signed 16-bit fields, so values above 0x7FFF read as negative.
        /// </summary>
        public struct HIDD_ATTRIBUTES
        {
            public Int32 Size;
            public Int16 VendorID;
            public Int16 ProductID;
            public Int16 VersionNumber;
        }

        /// <summary>
        /// The explicit offsets mirror the native union: On and RawValue share offset 4, so a
        /// button entry uses On and a value entry uses RawValue.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        internal struct HIDP_DATA
        {
            [FieldOffset(0)]
            internal Int16 DataIndex;
            [FieldOffset(2)]
            internal Int16 Reserved;
            [FieldOffset(4)]
            internal Int32 RawValue;
            [FieldOffset(4), MarshalAs(UnmanagedType.U1)]
            internal Boolean On;
        }

        /// <summary>
        /// The members keep their default values 0, 1 and 2, which is the order the native
        /// functions expect.
        /// </summary>
        internal enum HIDP_REPORT_TYPE
        {
            HidP_Input,
            HidP_Output,
            HidP_Feature
        }

        /// <summary>
        /// Layout must match the native capability structure field for field, including the 17
        /// reserved shorts, because HidP_GetCaps writes into it directly; the report byte lengths
        /// include the report ID byte.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct HidCaps
        {
            internal Int16 Usage;
            internal Int16 UsagePage;
            internal Int16 InputReportByteLength;
            internal Int16 OutputReportByteLength;
            internal Int16 FeatureReportByteLength;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 17)]
            internal Int16[] Reserved;
            internal Int16 NumberLinkCollectionNodes;
            internal Int16 NumberInputButtonCaps;
            internal Int16 NumberInputValueCaps;
            internal Int16 NumberInputDataIndices;
            internal Int16 NumberOutputButtonCaps;
            internal Int16 NumberOutputValueCaps;
            internal Int16 NumberOutputDataIndices;
            internal Int16 NumberFeatureButtonCaps;
            internal Int16 NumberFeatureValueCaps;
            internal Int16 NumberFeatureDataIndices;
        }
    }
}
