/*
 * Wraps a UsbHidPort so that each data report from the device is parsed into a CreditCardSwipe and
 * raised again as CreditCardReceived. Specified-device arrival and removal are forwarded as
 * SwipeArrived and SwipeRemoved. The constructor first builds the port and wires its events in
 * InitializeComponent. Only then does PullHIDConfigValues overwrite the vendor and product IDs, so
 * that order must be kept. Callers pass a window handle to RegisterHandle and can call
 * CheckDeviceIsPresent, and Dispose releases the port.
 */
using UsbLibrary;
using System;

namespace syvaria.Tokenizer.TelsalioSwipeService
{
    internal delegate void CreditCardSwipeDelegate(Object obj, CreditCardSwipeArgs args);

    internal class USBCreditCardSwipe : IDisposable
    {
        internal event CreditCardSwipeDelegate CreditCardReceived;
        internal event EventHandler SwipeArrived;
        internal event EventHandler SwipeRemoved;

        #region Constructor

        
        internal USBCreditCardSwipe()
        {
            InitializeComponent();

            // Must follow InitializeComponent, because it writes onto the port created there.
            PullHIDConfigValues();
        }

        #endregion

        #region Properties

        internal bool DeviceExists
        {
            get
            {
                return m_USBDevice.SpecifiedDevice != null;
            }
        }

        #endregion

        #region Private Methods

        private void PullHIDConfigValues()
        {
            // Any parse failure is swallowed by the empty catch, leaving the IDs set in
            // InitializeComponent.
            try
            {
                string strVendorId = "0801";
                string strProductId = "0011";

                // If either is empty, we can't pull back values.
                // Just use software defaults.
                if ((string.IsNullOrEmpty(strVendorId)) || (string.IsNullOrEmpty(strProductId)))
                    return;

                // Parse the digits.
                var culture = new System.Globalization.CultureInfo("en-US");
                // Hex "0801" parses to 2049, the same vendor ID already set; "0011" parses to 17,
                // which replaces the default product ID of 2.
                int intVendorId = int.Parse(strVendorId, System.Globalization.NumberStyles.HexNumber, culture);
                int intProductId = int.Parse(strProductId, System.Globalization.NumberStyles.HexNumber, culture);

                m_USBDevice.VendorId = intVendorId;
                m_USBDevice.ProductId = intProductId;
            }
            catch { }
        }

        private void FireCreditCardReceived(CreditCardSwipe ccSwipe)
        {
            // No args object is built when nobody has subscribed.
            if (CreditCardReceived != null)
            {
                CreditCardSwipeArgs args = new CreditCardSwipeArgs(ccSwipe);

                CreditCardReceived.Invoke(this, args);
            }
        }
        #endregion

        #region Public Methods
        public void CheckDeviceIsPresent()
        {
            m_USBDevice.CheckDevicePresent();
        }

        public void RegisterHandle(IntPtr Handle)
        {
            m_USBDevice.RegisterHandle(Handle);
        }

        #endregion

        #region Event Handlers
        private void m_USBDevice_OnDataRecieved(object sender, DataRecievedEventArgs args)
        {
            // CreditCardSwipe throws on a null or short report, and that exception leaves this
            // handler instead of raising CreditCardReceived.
            CreditCardSwipe ccSwipe = new CreditCardSwipe(args.data);

            if (ccSwipe != null)
                FireCreditCardReceived(ccSwipe);
        }

        private void m_USBDevice_OnDataSend(object sender, EventArgs e)
        {
        }

        private void m_USBDevice_OnDeviceArrived(object sender, EventArgs e)
        {
        }

        private void m_USBDevice_OnDeviceRemoved(object sender, EventArgs e)
        {
        }

        private void m_USBDevice_OnSpecifiedDeviceArrived(object sender, EventArgs e)
        {
            if (SwipeArrived != null)
            {
                // Sender and args from the port pass through unchanged, so subscribers see the
                // UsbHidPort as sender.
                SwipeArrived.Invoke(sender, e);
            }
        }

        private void m_USBDevice_OnSpecifiedDeviceRemoved(object sender, EventArgs e)
        {
            if (SwipeRemoved != null)
            {
                SwipeRemoved.Invoke(sender, e);
            }
        }
        #endregion

        public void Dispose()
        {
            if(m_USBDevice != null)
                m_USBDevice.Dispose();
        }

        #region USBHIDPort Code
        private UsbLibrary.UsbHidPort m_USBDevice;

        /// <summary>
        /// Sets default IDs 2049 and 2 and wires six port events. Only the data-received and
        /// specified-device handlers do work; the other three are empty.
        /// </summary>
        private void InitializeComponent()
        {
            // 
            // m_USBDevice
            // 
            this.m_USBDevice = new UsbLibrary.UsbHidPort();
            this.m_USBDevice.ProductId = 2;
            this.m_USBDevice.VendorId = 2049;
            this.m_USBDevice.OnSpecifiedDeviceRemoved += new System.EventHandler(this.m_USBDevice_OnSpecifiedDeviceRemoved);
            this.m_USBDevice.OnDeviceArrived += new System.EventHandler(this.m_USBDevice_OnDeviceArrived);
            this.m_USBDevice.OnDeviceRemoved += new System.EventHandler(this.m_USBDevice_OnDeviceRemoved);
            this.m_USBDevice.OnDataRecieved += new UsbLibrary.DataRecievedEventHandler(this.m_USBDevice_OnDataRecieved);
            this.m_USBDevice.OnSpecifiedDeviceArrived += new System.EventHandler(this.m_USBDevice_OnSpecifiedDeviceArrived);
            this.m_USBDevice.OnDataSend += new System.EventHandler(this.m_USBDevice_OnDataSend);
        }
        #endregion
    }
}
