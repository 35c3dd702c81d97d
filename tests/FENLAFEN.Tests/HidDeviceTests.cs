/*
 * Checks that PPHIDDevice.getDevicePidIndex returns the position of the product ID that matches
 * the device path, or -1 when the vendor ID or every product ID fails to match.
 */
using FENLAFEN.WindowsHID;
using Xunit;

namespace Tests
{
    public class HidDeviceTests
    {
        const string Path = @"\\?\hid#vid_0801&pid_0011&mi_00#7&1f0d5a7c&0&0000#{4d1e55b2-f16f-11cf-88cb-001111000030}";

        [Fact]
        public void DevicePathMatchesTheIndexOfItsProductIdOnly()
        {
            Assert.Equal(1, PPHIDDevice.getDevicePidIndex(Path, 0x801, new ushort[] { 0x0002, 0x0011 }));
            Assert.Equal(-1, PPHIDDevice.getDevicePidIndex(Path, 0x801, new ushort[] { 0x0002, 0x0110 }));
            Assert.Equal(-1, PPHIDDevice.getDevicePidIndex(Path, 0x802, new ushort[] { 0x0011 }));
        }
    }
}
