/*
 * Exception for HID failures; GenerateWithWinError appends the calling thread's last Win32 error,
 * as eight hex digits, to the message.
 */
using System;
using System.Runtime.InteropServices;

namespace FENLAFEN.WindowsHID
{
    internal class HIDDeviceException : ApplicationException
    {
        internal HIDDeviceException(string strMessage) : base(strMessage) { }

        internal static HIDDeviceException GenerateWithWinError(string strMessage)
        {
            return new HIDDeviceException(string.Format("Msg:{0} WinEr:{1:X8}", strMessage, Marshal.GetLastWin32Error()));
        }
    }
}
