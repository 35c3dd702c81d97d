/*
 * Concrete device that turns the base class hooks into public events and sends data through
 * whichever report type the device supports.
 */
using FENLAFEN.Win32;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FENLAFEN.WindowsHID
{
    internal class Hid : PPHIDDevice
    {
        /// <summary>
        /// Lists devices with vendor 0x801 and the given product ID as (name, path, opener) tuples;
        /// the opener creates a new Hid on each call and returns null if Open returns false.
        /// </summary>
        public static List<Tuple<string, string, Func<Hid>>> getList(ushort pid)
        {
            return FindDevices(0x801, new ushort[] { pid })
                .Select(x => new Tuple<string, string, Func<Hid>>
                    (
                        x.FriendlyName,
                        x.DevicePath,
                        () => FromID( x.DevicePath)
                    ))
                .ToList();
        }


        /// <summary>
        /// Open may also throw HIDDeviceException when the device yields no preparsed data.
        /// </summary>
        public static Hid FromID(string ID)
        {
            var dev = new Hid();
            if (dev.Open(ID))
                return dev;
            return null;
        }

        public Hid() : base() { }

        /// <summary>
        /// Uses the output report when the device declares one, otherwise the feature report;
        /// either path pads data to that report size and throws on overlong data or on a Win32
        /// failure.
        /// </summary>
        public bool Send(byte[] Data)
        {
            if (IsOutputReportAvailable)
                return SetOutputReport(Data);
            return SetFeatureReport(Data);
        }

        /// <summary>
        /// The returned buffer is feature-report length, with FeatureID in byte 0 and the rest
        /// filled by the driver.
        /// </summary>
        public bool Get(byte FeatureID, out byte[] Data)
        {
            return GetFeatureReport(FeatureID, out Data);
        }

        public event EventHandler<byte[]> InputReceived;

        protected override void HandleInputReportDataReceived(byte[] data)
        {
            if (InputReceived != null)
                InputReceived(this, data);

        }

        public event EventHandler<bool> OnConnected;

        /// <summary>
        /// Logs every transition before raising OnConnected; both events run on whatever thread the
        /// base class calls its hook from.
        /// </summary>
        protected override void HandleStateChanged(bool isConnected)
        {
            TelsaLio.Logger.Default.Log( TelsaLio.LoggerFlags.CriticalException,
                String.Format("USB Connection->({0})", isConnected));

            if (OnConnected != null)
                OnConnected(this, isConnected);
        }
    
    
    }



}
