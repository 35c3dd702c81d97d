/*
 * Property bag filled by FindDevices for each matching HID interface; FindDevices sets only
 * DevicePath, FriendlyName and ProductId.
 */
using System;

namespace FENLAFEN.WindowsHID
{
    internal class HIDDeviceInformation
    {
        internal string DevicePath { get; set; }
        internal string FriendlyName { get; set; }
        internal string HardwareId { get; set; }
        internal string InstanceId { get; set; }
        internal string ParentInstanceId { get; set; }
        internal UInt16 ProductId { get; set; }
    }
}
