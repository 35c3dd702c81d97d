/*
 * Stand-in for UsbLibrary's UsbHidPort. It hands on to HidSharp: CheckDevicePresent finds the HID
 * device by vendor and product id, SendData writes a report to it, and input reports are raised
 * through OnDataRecieved. With no such device attached, SpecifiedDevice stays null.
 */
using System;
using System.Threading;
using HidSharp;

namespace UsbLibrary
{
    public class DataRecievedEventArgs : EventArgs
    {
        public readonly byte[] data;
        public DataRecievedEventArgs(byte[] data) { this.data = data; }
    }

    public delegate void DataRecievedEventHandler(object sender, DataRecievedEventArgs args);

    public class SpecifiedDevice : IDisposable
    {
        private readonly HidStream stream;
        private readonly UsbHidPort port;

        internal SpecifiedDevice(UsbHidPort port, HidStream stream)
        {
            this.port = port;
            this.stream = stream;
            stream.ReadTimeout = Timeout.Infinite;
            new Thread(ReadLoop) { IsBackground = true }.Start();
        }

        public void SendData(byte[] data)
        {
            stream.Write(data);
            port.RaiseDataSend();
        }

        private void ReadLoop()
        {
            try
            {
                while (true)
                    port.RaiseDataRecieved(stream.Read());
            }
            catch (Exception)
            {
                port.DeviceGone(this);
            }
        }

        public void Dispose() { stream.Dispose(); }
    }

    public class UsbHidPort : IDisposable
    {
        public int VendorId { get; set; }
        public int ProductId { get; set; }
        public SpecifiedDevice SpecifiedDevice { get; private set; }

        public event EventHandler OnSpecifiedDeviceArrived;
        public event EventHandler OnSpecifiedDeviceRemoved;
        public event EventHandler OnDeviceArrived;
        public event EventHandler OnDeviceRemoved;
        public event EventHandler OnDataSend;
        public event DataRecievedEventHandler OnDataRecieved;

        public void CheckDevicePresent()
        {
            HidDevice device = DeviceList.Local.GetHidDeviceOrNull(VendorId, ProductId);
            if (device != null && device.TryOpen(out HidStream stream))
            {
                SpecifiedDevice = new SpecifiedDevice(this, stream);
                OnDeviceArrived?.Invoke(this, EventArgs.Empty);
                OnSpecifiedDeviceArrived?.Invoke(this, EventArgs.Empty);
            }
            else if (SpecifiedDevice != null)
            {
                DeviceGone(SpecifiedDevice);
            }
        }

        /// <summary>Windows hands device notifications to this window; HidSharp needs none.</summary>
        public void RegisterHandle(IntPtr handle)
        {
            CheckDevicePresent();
        }

        internal void RaiseDataSend() { OnDataSend?.Invoke(this, EventArgs.Empty); }

        internal void RaiseDataRecieved(byte[] data) { OnDataRecieved?.Invoke(this, new DataRecievedEventArgs(data)); }

        internal void DeviceGone(SpecifiedDevice device)
        {
            if (SpecifiedDevice != device) return;
            SpecifiedDevice = null;
            device.Dispose();
            OnDeviceRemoved?.Invoke(this, EventArgs.Empty);
            OnSpecifiedDeviceRemoved?.Invoke(this, EventArgs.Empty);
        }

        public void Dispose()
        {
            SpecifiedDevice?.Dispose();
            SpecifiedDevice = null;
        }
    }
}
