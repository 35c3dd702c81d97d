/*
 * Keeps one process-wide owner of the cash drawer and wires it to a window handle. Handle has to
 * be set before CashDrawer is read, because the getter registers that handle only while no device
 * is found. After Dispose the instance stays unusable for the rest of the process.
 * DisposeCashDrawer, by contrast, releases just the drawer, so the next read builds a new one.
 */
using System;

using UsbLibrary;

namespace SharedLibrary.USBDevices
{
    public class USBSingleton
    {
        private bool m_bIsDisposed = false;
        private IntPtr m_Handle = IntPtr.Zero;
        private USBCashDrawer m_CashDrawer = null;

        #region Standard Singleton setup
        protected USBSingleton() { }

        public static USBSingleton Instance
        {
            get
            {
                return SingletonCreator.CreatorInstance;
            }
        }

        /// <summary>
        /// A static readonly field in a nested class, so the CLR creates the instance once,
        /// thread-safely, when this type is initialized.
        /// </summary>
        private sealed class SingletonCreator
        {
            private static readonly USBSingleton _instance = new USBSingleton();

            public SingletonCreator()
            {

            }

            public static USBSingleton CreatorInstance
            {
                get
                {
                    return _instance;
                }
            }
        }
        #endregion

        #region Each Attached Device should have its own property
        /// <summary>
        /// Returns null after Dispose. Otherwise it creates the drawer on first use and
        /// re-registers the handle on every read while the device is still missing. With a zero
        /// handle, the drawer is returned unregistered.
        /// </summary>
        public USBCashDrawer CashDrawer
        {
            get
            {
                if (m_bIsDisposed) return null;

                if (m_CashDrawer == null)
                    m_CashDrawer = new USBCashDrawer();

                if (!m_CashDrawer.DeviceExists && m_Handle != IntPtr.Zero)
                {
                    try
                    {
                        m_CashDrawer.RegisterHandle(m_Handle);
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("CashDrawer RegisterHandler Exception: " + ex.Message.Replace(Environment.NewLine, " ") + "; InnerException: " + ex.InnerException?.Message.Replace(Environment.NewLine, " "));
                    }
                }
                return m_CashDrawer;
            }
        }

        #endregion

        #region IDisposable Members
        /// <summary>
        /// The flag is set first, so repeat calls return at once and CashDrawer yields null from
        /// then on.
        /// </summary>
        public void Dispose()
        {
            if (m_bIsDisposed) return;
            m_bIsDisposed = true;
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~USBSingleton()
        {
            Dispose(false);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (m_CashDrawer != null)
                {
                    m_CashDrawer.Dispose();
                    m_CashDrawer = null;
                }
            }
        }
        #endregion

        public bool IsDisposed
        {
            get { return m_bIsDisposed; }
        }

        //should be called prior to instance in Main() as required by USB Libary
        public IntPtr Handle
        {
            get { return m_Handle; }
            set { m_Handle = value; }
        }

        /// <summary>
        /// Unlike Dispose, this leaves the disposed flag alone.
        /// </summary>
        public void DisposeCashDrawer()
        {
            m_CashDrawer?.Dispose();
            m_CashDrawer = null;
        }
    }
}
