/*
 * Drives a USB HID cash drawer through UsbLibrary's UsbHidPort. The constructor builds the port
 * and sets the vendor and product IDs to look for. OpenCashDrawer then locates the device if
 * needed and sends it a fixed report. USBSingleton owns one instance and supplies the window
 * handle through RegisterHandle.
 */
using System;

using UsbLibrary;

namespace SharedLibrary.USBDevices
{
    public class USBCashDrawer : IDisposable
    {
        private UsbHidPort m_USBDevice;

        #region Constructor
        // public Constructor
        public USBCashDrawer()
        {
            InitializeComponent();
            PullHIDConfigValues();
        }
        #endregion

        /// <summary>
        /// True once the port has located a device that matches the configured IDs.
        /// </summary>
        public bool DeviceExists
        {
            get { return (m_USBDevice.SpecifiedDevice != null); }
        }

        /// <summary>
        /// Parsing the hex strings yields the same IDs already set in InitializeComponent: 0x07C5
        /// is 1989 and 0x0500 is 1280. A parse error is rethrown as a one-line message.
        /// </summary>
        private void PullHIDConfigValues()
        {
            try
            {
                string strVendorID = @"07C5";
                string strProdID = @"0500";

                if (string.IsNullOrEmpty(strVendorID) || string.IsNullOrEmpty(strProdID))
                {
                    return;
                }

                int iVendorID = Int32.Parse(strVendorID, System.Globalization.NumberStyles.HexNumber);
                int iProdID = Int32.Parse(strProdID, System.Globalization.NumberStyles.HexNumber);

                m_USBDevice.VendorId = iVendorID;
                m_USBDevice.ProductId = iProdID;
            }
            catch (Exception ex)
            {
                throw new Exception("Setup device: " + ex.Message.Replace(Environment.NewLine, " ") + "; InnerException: " + ex.InnerException?.Message.Replace(Environment.NewLine, " "));
            }
        }

        /// <summary>
        /// Probes for the device only if it hasn't been found yet. Returns false when no device is
        /// present, and true once SendData returns without throwing. Any library failure is
        /// rethrown with newlines flattened so the message fits on one line.
        /// </summary>
        public bool OpenCashDrawer()
        {
            try
            {
                if (m_USBDevice.SpecifiedDevice == null)
                {
                    m_USBDevice.CheckDevicePresent();
                }

                if (m_USBDevice.SpecifiedDevice != null)
                {
                    byte[] data = { 0x00, 0x00, 0x01, 0x00 };
                    m_USBDevice.SpecifiedDevice.SendData(data);
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                throw new Exception("Open Drawer Exception: " + ex.Message.Replace(Environment.NewLine, " ") + "; InnerException: " + ex.InnerException?.Message.Replace(Environment.NewLine, " "));
            }
        }

        /// <summary>
        /// USBSingleton.CashDrawer calls this with USBSingleton.Handle while no device has been
        /// found.
        /// </summary>
        public void RegisterHandle(IntPtr Handle)
        {
            m_USBDevice.RegisterHandle(Handle);
        }

        #region Component Designer generated code
        /// <summary>
        /// These handlers are subscribed in InitializeComponent but do nothing.
        /// </summary>
        private void m_USBDevice_OnDataRecieved(object sender, DataRecievedEventArgs args) { }
        private void m_USBDevice_OnDataSend(object sender, EventArgs e) { }
        private void m_USBDevice_OnDeviceArrived(object sender, EventArgs e) { }
        private void m_USBDevice_OnDeviceRemoved(object sender, EventArgs e) { }
        private void m_USBDevice_OnSpecifiedDeviceArrived(object sender, EventArgs e) { }
        private void m_USBDevice_OnSpecifiedDeviceRemoved(object sender, EventArgs e) { }

        private void InitializeComponent()
        {
            this.m_USBDevice = new UsbLibrary.UsbHidPort();
            // 
            // m_USBDevice
            // 
            this.m_USBDevice.ProductId = 1280;
            this.m_USBDevice.VendorId = 1989;
            this.m_USBDevice.OnSpecifiedDeviceRemoved += new System.EventHandler(this.m_USBDevice_OnSpecifiedDeviceRemoved);
            this.m_USBDevice.OnDeviceArrived += new System.EventHandler(this.m_USBDevice_OnDeviceArrived);
            this.m_USBDevice.OnDeviceRemoved += new System.EventHandler(this.m_USBDevice_OnDeviceRemoved);
            this.m_USBDevice.OnDataRecieved += new UsbLibrary.DataRecievedEventHandler(this.m_USBDevice_OnDataRecieved);
            this.m_USBDevice.OnSpecifiedDeviceArrived += new System.EventHandler(this.m_USBDevice_OnSpecifiedDeviceArrived);
            this.m_USBDevice.OnDataSend += new System.EventHandler(this.m_USBDevice_OnDataSend);
        }
        #endregion

        #region IDisposable Members
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~USBCashDrawer()
        {
            Dispose(false);
        }

        /// <summary>
        /// Only an explicit Dispose releases the port; the finalizer path releases nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (m_USBDevice != null) m_USBDevice.Dispose();
            }
        }
        #endregion
    }
}
