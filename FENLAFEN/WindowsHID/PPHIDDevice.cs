/*
 * Wraps one opened HID device. Open creates an overlapped handle, reads the input, output and
 * feature report sizes from the preparsed data, wraps the handle in an async FileStream and starts
 * ReadInput; ReadInput splits each read into report-sized arrays and posts them to inputQueue for
 * HandleInputReportDataReceived. Outgoing data is zero-padded to the declared output or feature
 * size before the HidD calls. m_isConnected changes only through SetConnected, and Close cancels
 * the reader, closes the stream and clears that state. The static FindDevices and
 * getDevicePidIndex pick present HID interfaces whose path contains the wanted vendor and product
 * IDs.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Threading;
using System.Collections.Concurrent;
using FENLAFEN.Win32;
using System.Threading.Tasks;
using Microsoft.Win32.SafeHandles;
using System.Runtime.InteropServices;
using System.Text;
using TelsaLio;
using MMXNET;

namespace FENLAFEN.WindowsHID
{
    /// <summary>
    /// Subclasses add behaviour only through the three virtual Handle hooks; this class does the
    /// I/O and tracks the connection state.
    /// </summary>
    internal abstract class PPHIDDevice : Win32HID, IDisposable
    {
        /// <summary>
        /// Owns m_hHandle once Open succeeds, because the SafeFileHandle is created with ownsHandle
        /// true. Closing the stream therefore also closes the device handle, which is why Close and
        /// Dispose zero m_hHandle instead of closing it again.
        /// </summary>
        FileStream m_fileStream = null;

        /// <summary>
        /// Byte lengths from HidP_GetCaps, each including the report ID byte. They stay 0 until
        /// Open, and a 0 output or feature length marks that report type as absent.
        /// </summary>
        int m_inputReportLength = 0;
        int m_outputReportLength = 0;
        int m_featureReportLength = 0;

        protected IntPtr m_hHandle = IntPtr.Zero;

        /// <summary>
        /// m_isConnected is the state reported to subclasses. Open sets m_tryConnect before the
        /// reader starts, so ReadInput's loop, which runs while either flag is true, keeps going
        /// even before SetConnected(true) has run.
        /// </summary>
        bool m_isConnected = false;
        bool m_tryConnect = false;

        byte[] m_arrInputReport = null;

        /// <summary>
        /// True only after a successful Open and before Close: Close zeroes m_hHandle and clears
        /// m_isConnected, and a failed Open leaves the handle at zero.
        /// </summary>
        public bool IsOpen
        {
            get
            {
                return m_isConnected && m_hHandle != IntPtr.Zero && m_hHandle != InvalidHandleValue;
            }
        }

        protected bool IsFeatureReportAvailable
        {
            get
            {
                return m_featureReportLength > 0;
            }
        }

        protected bool IsOutputReportAvailable
        {
            get
            {
                return m_outputReportLength > 0;
            }
        }


        #region IDisposable Members
        /// <summary>
        /// Closing the stream releases the device handle, but unlike Close this neither cancels the
        /// reader's token nor calls SetConnected(false), so no HandleStateChanged is raised.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool bDisposing)
        {
            if (bDisposing)
            {
                if (m_fileStream != null)
                {
                    m_fileStream.Close();
                    m_fileStream = null;
                    m_hHandle = IntPtr.Zero; // the stream owned the handle and closed it
                }
            }
        }
        #endregion

        /// <summary>
        /// Every parsed input report is posted here as an action that calls
        /// HandleInputReportDataReceived, so subclass handlers run from the queue rather than
        /// inside the read loop.
        /// </summary>
        ActionQueue<int> inputQueue = new ActionQueue<int>();
        byte[][] bufferList = new byte[bufferCount][];

        ConcurrentQueue<KeyValuePair<int, int>> processQueue = new ConcurrentQueue<KeyValuePair<int, int>>();

        #region Open & close
        AutoResetEvent multiReadEvent = new AutoResetEvent(false);
        /// <summary>
        /// The reader creates a new source each time it starts. Close cancels it, which ends the
        /// pending ReadAsync with OperationCanceledException and sends the reader into its catch.
        /// </summary>
        CancellationTokenSource m_cancellationTokenSource = null;
        internal PPHIDDevice()
        {
            m_isConnected = false;
        }

        /// <summary>
        /// Tears down in a fixed order: it first cancels the reader so its pending read ends, then
        /// flushes and closes the stream, which also closes the handle. Every exception is
        /// swallowed and the method always returns true. The finally block clears the handle and
        /// both flags, and raises HandleStateChanged(false) only if the device was connected.
        /// </summary>
        internal bool Close()
        {
            try
            {
                if (m_fileStream != null)
                    try
                    {
                        if (m_cancellationTokenSource != null)
                            m_cancellationTokenSource.Cancel();

                        m_fileStream.Flush();
                        m_fileStream.Close();

                    }
                    catch (IOException)
                    {
                    }
                    catch (OperationCanceledException)
                    {
                    }
                    catch (Exception)
                    {
                    }
                    finally
                    {
                        // The fields are cleared even if closing threw, so a second Close skips
                        // the stream.
                        m_fileStream = null;
                        m_hHandle = IntPtr.Zero; // the stream owned the handle and closed it
                    }

                try
                {
                    // A non-zero handle here means no stream took ownership of it, so it is closed
                    // directly.
                    if (m_hHandle != IntPtr.Zero)
                    {
                        CloseHandle(m_hHandle);
                    }
                }
                catch
                {
                }


            }
            catch (Exception)
            {
            }
            finally
            {
                m_hHandle = IntPtr.Zero;

                SetConnected(false);
                m_tryConnect = false;
            }
            return true;
        }

        /// <summary>
        /// Returns true only if the device reached the connected state. An invalid path returns
        /// false; a handle that yields no preparsed data is closed and a HIDDeviceException
        /// carrying the last Win32 error is thrown.
        /// </summary>
        internal bool Open(string strPath)
        {

            // The handle is opened with FILE_FLAG_OVERLAPPED because the FileStream built from it
            // below is asynchronous, and the handle's mode must match the stream's.
            m_hHandle = CreateFile(strPath, MAXIMUM_ALLOWED, 3, IntPtr.Zero, 3, FILE_FLAG_OVERLAPPED, IntPtr.Zero);
            if (m_hHandle != InvalidHandleValue)
            {
                IntPtr lpData = IntPtr.Zero;
                if (HidD_GetPreparsedData(m_hHandle, out lpData))
                {
                    try
                    {
                        HidCaps caps;
                        HidP_GetCaps(lpData, out caps);
                        m_inputReportLength = caps.InputReportByteLength;
                        m_outputReportLength = caps.OutputReportByteLength;
                        m_featureReportLength = caps.FeatureReportByteLength;

                        // Asks the HID driver to keep up to 512 input reports in its ring buffer,
                        // so reports that arrive while no read is pending are held rather than
                        // overwritten.
                        uint bufferNumber = 512;
                        uint bytesReturned = 0;
                        DeviceIoControl(m_hHandle, IOCTL_SET_NUM_DEVICE_INPUT_BUFFERS, ref bufferNumber, 4, IntPtr.Zero, 0, out bytesReturned, IntPtr.Zero);

                        // The stream's buffer size equals one input report, and isAsync true lets
                        // ReadAsync use overlapped I/O on the handle.
                        m_fileStream = new FileStream(new SafeFileHandle(m_hHandle, true), FileAccess.ReadWrite, m_inputReportLength, true);
                        m_arrInputReport = new Byte[m_inputReportLength];

                        // Set before the reader thread starts, so ReadInput's loop condition is
                        // already true the first time it is checked.
                        m_tryConnect = true;

                        // The thread runs ReadInput only up to its first await; later reads
                        // continue as task continuations, so Highest priority applies only to that
                        // first part.
                        var readThread = new Thread(async () => await ReadInput());
                        readThread.Priority = ThreadPriority.Highest;
                        readThread.Start();

                        // we are connected
                        SetConnected(true);
                    }
                    finally
                    {
                        // The caps have already been copied into fields, so the preparsed data is
                        // freed here both on success and on exception.
                        if (lpData != IntPtr.Zero)
                        {
                            HidD_FreePreparsedData(lpData);
                            lpData = IntPtr.Zero;
                        }
                    }
                }
                else
                {
                    CloseHandle(m_hHandle);
                    m_hHandle = IntPtr.Zero;
                    throw HIDDeviceException.GenerateWithWinError("GetPreparsedData failed");
                }
            }
            else
            {
                // Turns the invalid-handle value into zero, the value the rest of the class
                // checks. m_isConnected stays as it was, so Open returns false for a fresh device.
                m_hHandle = IntPtr.Zero;
            }
            return m_isConnected;
        }
        #endregion
        const int bufferCount = 8;
        const int readReportCount = 64;
        /// <summary>
        /// Compares before assigning, so HandleStateChanged fires once per real transition; the
        /// repeated SetConnected(false) calls from Close and from the reader's exit paths then
        /// raise no second event.
        /// </summary>
        private void SetConnected(bool isConnected)
        {
            if (m_isConnected != isConnected)
            {
                m_isConnected = isConnected;
                HandleStateChanged(m_isConnected);
            }
        }
        private async Task ReadMulti()
        {
            if (m_fileStream == null) return;


            for (int i = 0; i < bufferCount; i++)
                bufferList[i] = new byte[m_inputReportLength * readReportCount];

            Thread procThread = new Thread(() =>
                {

                    try
                    {
                        while (true)
                        {

                            KeyValuePair<int, int> item;
                            if (processQueue.TryDequeue(out item))
                            {

                                int importPosition = 0;
                                while (importPosition < item.Value)
                                {
                                    byte[] importBytes = new byte[m_inputReportLength];
                                    Array.Copy(bufferList[item.Key], importPosition, importBytes, 0, m_inputReportLength);
                                    HandleInputReportDataReceived(importBytes);
                                    importPosition += m_inputReportLength;
                                }

                            }
                            else
                            {
                                multiReadEvent.WaitOne();
                            }
                        }
                    }
                    catch { }
                });

            procThread.Start();
            try
            {
                
                m_cancellationTokenSource = new CancellationTokenSource();

                int bufferIndex = 0;
                while (m_isConnected || m_tryConnect)
                {

                    int readCount = await m_fileStream.ReadAsync(bufferList[bufferIndex], 0, m_inputReportLength * readReportCount, m_cancellationTokenSource.Token);

                    if (readCount > 0)
                    {
                        processQueue.Enqueue(new KeyValuePair<int, int>(bufferIndex, readCount));

                        bufferIndex++;
                        if (bufferIndex >= bufferCount)
                            bufferIndex = 0;

                        multiReadEvent.Set();
                    }
                }
                SetConnected(false);
            }
            catch (Exception ex)
            {
                Logger.Default.Log(LoggerFlags.SendException, ex.Message);
                Logger.Default.Log(LoggerFlags.CriticalException, "USB ReadInput exit for exception");
                SetConnected(false);
            }
            m_tryConnect = false;

            procThread.Abort();
        }
        private void ReadOverlapped()
        {
            if (m_hHandle == IntPtr.Zero) return;
            var overlapped = new NativeOverlapped();
            try
            {
                byte[] arrInputReport = new byte[m_inputReportLength * readReportCount];
                overlapped.EventHandle = CreateEvent(IntPtr.Zero, false, false, null);
                m_cancellationTokenSource = new CancellationTokenSource();
                while (m_isConnected || m_tryConnect || !m_cancellationTokenSource.IsCancellationRequested)
                {
                    int bytesRead = 0;
                    if (ReadFile(m_hHandle, arrInputReport, arrInputReport.Length, ref bytesRead, ref overlapped) == false && Marshal.GetLastWin32Error() == ERROR_IO_PENDING)
                    {
                        while (true)
                        {
                            if (GetOverlappedResult(m_hHandle, ref overlapped, out bytesRead, false))
                            {
                                Logger.Default.Log(LoggerFlags.CriticalException, string.Format("overlapped : {0} bytes", bytesRead));
                                break;
                            }
                            else
                            {
                                Thread.Sleep(20);
                            }
                            if (m_cancellationTokenSource.IsCancellationRequested)
                            {
                                CancelIo(m_hHandle);
                                break;
                            }
                        }
                    }

                    if (bytesRead > 0)
                    {
                        Logger.Default.Log(LoggerFlags.CriticalException, string.Format("input : {0} bytes", bytesRead));

                        int importPosition = 0;
                        while (importPosition < bytesRead)
                        {
                            byte[] importBytes = new byte[m_inputReportLength];
                            Array.Copy(arrInputReport, importPosition, importBytes, 0, m_inputReportLength);
                            inputQueue.Queue(() =>
                                {
                                    HandleInputReportDataReceived(importBytes);
                                    return 0;
                                });
                            importPosition += m_inputReportLength;
                        }
                    }
                    bytesRead = 0;
                }
                SetConnected(false);
            }
            catch (Exception ex)
            {
                Logger.Default.Log(LoggerFlags.SendException, ex.Message);
                Logger.Default.Log(LoggerFlags.CriticalException, "USB ReadInput exit for exception");
                SetConnected(false);
            }
            if (overlapped.EventHandle != IntPtr.Zero)
                CloseHandle(overlapped.EventHandle);
            m_tryConnect = false;
        }


        #region BeginRead

        void ReadCallback(IAsyncResult result)
        {
            var idx = (int)result.AsyncState;
            var nextIdx = idx >= (bufferCount - 1) ? 0 : idx + 1;

            try
            {
                m_fileStream.BeginRead(bufferList[nextIdx], 0, m_inputReportLength * readReportCount, ReadCallback, nextIdx);

                var length = m_fileStream.EndRead(result);



                if (length > 0)
                {

                    int importPosition = 0;
                    while (importPosition < length)
                    {
                        byte[] importBytes = new byte[m_inputReportLength];
                        Array.Copy(bufferList[idx], importPosition, importBytes, 0, m_inputReportLength);
                        inputQueue.Queue(() =>
                        {
                            HandleInputReportDataReceived(importBytes);
                            return 0;
                        });
                        importPosition += m_inputReportLength;
                    }

                }
                else
                {
                    SetConnected(false);
                }
            }
            catch
            {
                SetConnected(false);
            }
        }
        private void ReadBeginRead()
        {
            if (m_hHandle == IntPtr.Zero) return;

            for (int i = 0; i < bufferCount; i++)
                bufferList[i] = new byte[m_inputReportLength * readReportCount];
            try
            {

                m_fileStream.BeginRead(bufferList[0], 0, m_inputReportLength * readReportCount, ReadCallback, 0);


            }
            catch (Exception ex)
            {
                Logger.Default.Log(LoggerFlags.SendException, ex.Message);
                Logger.Default.Log(LoggerFlags.CriticalException, "USB ReadInput exit for exception");
                SetConnected(false);
            }
            m_tryConnect = false;
        }
        #endregion

        const int maxReportCount = 512;
        /// <summary>
        /// Reader started by Open. Each ReadAsync may return several whole input reports back to
        /// back; these are sliced into separate arrays and queued. Example: with a 65-byte report,
        /// a read of 130 bytes yields copies of bytes 0-64 and 65-129. Cancellation by Close,
        /// device removal or any other exception goes to the catch, which logs it and calls
        /// SetConnected(false); m_tryConnect is cleared on every exit.
        /// </summary>
        private async Task ReadInput()
        {
            if (m_fileStream == null) return;

            // Leaves room for 512 reports per read, the same count requested from the driver in
            // Open, so one read can drain all buffered reports.
            int bufferMax = maxReportCount * m_inputReportLength;
            byte[] buffer = new byte[bufferMax];
            try
            {
                m_cancellationTokenSource = new CancellationTokenSource();

                while (m_isConnected || m_tryConnect)
                {
                    int readCount = await m_fileStream.ReadAsync(buffer, 0, bufferMax, m_cancellationTokenSource.Token);
                    // Logs every read with a tick timestamp and the byte count, under the
                    // SendException flag.
                    Logger.Default.Log(LoggerFlags.SendException, string.Format("{0}, data length - {1}", DateTime.Now.Ticks, readCount));
                    if (readCount > 0)
                    {
                        int importPosition = 0;
                        // Assumes readCount is a whole multiple of the report length, as HID reads
                        // deliver whole reports; a partial tail would make Array.Copy throw and
                        // end the reader through the catch.
                        while (importPosition < readCount)
                        {
                            // A fresh array per report is needed because the queued action runs
                            // later, when buffer may already hold the next read.
                            byte[] importBytes = new byte[m_inputReportLength];
                            Array.Copy(buffer, importPosition, importBytes, 0, m_inputReportLength);
                            inputQueue.Queue(() =>
                            {
                                HandleInputReportDataReceived(importBytes);
                                return 0;
                            });
                            importPosition += m_inputReportLength;
                        }
                    }
                }
                SetConnected(false);
            }
            catch (Exception ex)
            {
                Logger.Default.Log(LoggerFlags.SendException, ex.Message);
                Logger.Default.Log(LoggerFlags.CriticalException, "USB ReadInput exit for exception");
                SetConnected(false);
            }
            m_tryConnect = false;
        }

        /// <summary>
        /// Sends data as a feature report, with the caller's first byte as the report ID. Data is
        /// zero-padded to the feature length; for example, {0x02, 0x10} with a 9-byte length
        /// becomes 02 10 00 00 00 00 00 00 00. Empty data returns false without any call, and a
        /// failed HidD_SetFeature throws, so non-empty data either returns true or throws.
        /// </summary>
        protected bool SetFeatureReport(byte[] data)
        {
            bool isSuccess = false;
            if (data.Length > 0)
            {
                byte[] TXData = BuildFeatureReportData(data);

                Logger.Default.Log(LoggerFlags.CriticalException, "SetFeature : " + utils.ByteArrayToHexString(TXData));

                isSuccess = HidD_SetFeature(m_hHandle, TXData, TXData.Length);
                if (isSuccess == false)
                {
                    int err = Marshal.GetLastWin32Error();
                    string errString = new System.ComponentModel.Win32Exception(err).Message;
                    throw new Exception("Win32 Error 0x" + err.ToString("X8") + ", " + errString);
                }
            }
            return isSuccess;
        }
        /// <summary>
        /// Same contract as SetFeatureReport, but uses the output report length and
        /// HidD_SetOutputReport instead of writing through the FileStream.
        /// </summary>
        protected bool SetOutputReport(byte[] data)
        {
            bool isSuccess = false;
            if (data.Length > 0)
            {
                byte[] TXData = BuildOutputReportData(data);

                Logger.Default.Log(LoggerFlags.CriticalException, "Set Output : " + utils.ByteArrayToHexString(TXData));

                isSuccess = HidD_SetOutputReport(m_hHandle, TXData, TXData.Length);
                if (isSuccess == false)
                {
                    int err = Marshal.GetLastWin32Error();
                    string errString = new System.ComponentModel.Win32Exception(err).Message;
                    throw new Exception("Win32 Error 0x" + err.ToString("X8") + ", " + errString);
                }
            }
            return isSuccess;
        }

        /// <summary>
        /// Another output path, which writes the padded report through the FileStream. It returns
        /// false without writing for empty data or when no writable stream exists, and exceptions
        /// from Write propagate.
        /// </summary>
        protected bool WriteReport(byte[] data)
        {
            bool isSuccess = false;
            if (data.Length > 0 && m_fileStream != null && m_fileStream.CanWrite)
            {
                byte[] TXData = BuildOutputReportData(data);

                Logger.Default.Log(LoggerFlags.CriticalException, "USB Out : " + utils.ByteArrayToHexString(TXData));

                m_fileStream.Write(TXData, 0, TXData.Length);
                isSuccess = true;


            }
            return isSuccess;
        }


        /// <summary>
        /// Prepares a zeroed buffer of feature length with the requested report ID in byte 0, for
        /// the driver to fill; a failed read throws with the Win32 code. Before Open, or on a
        /// device without feature reports, the length is 0 and setting byte 0 throws
        /// IndexOutOfRangeException.
        /// </summary>
        protected bool GetFeatureReport(byte ID, out byte[] data)
        {
            data = new byte[m_featureReportLength];
            data[0] = ID;
            bool isSuccess= GetFeatureReport(data);
            if(isSuccess == false)
            {
                int err = Marshal.GetLastWin32Error();
                string errString = new System.ComponentModel.Win32Exception(err).Message;
                throw new Exception("Win32 Error 0x" + err.ToString("X8") + ", " + errString);
            }
            return isSuccess;

        }
        /// <summary>
        /// On success the driver fills the caller's buffer in place and a copy is passed to
        /// HandleFeatureReportDataReceived, so the handler cannot change the caller's array;
        /// exceptions from the handler are swallowed. On failure only a log entry is written and
        /// false is returned.
        /// </summary>
        protected bool GetFeatureReport(byte[] data)
        {
            bool isSuccess = false;

            isSuccess = HidD_GetFeature(m_hHandle, data, data.Length);
            if (isSuccess)
            {
                try
                {
                    int dataLength = data.Length;
                    if (dataLength > 0)
                    {
                        byte[] data2 = new Byte[dataLength];

                        Array.Copy(data, 0, data2, 0, dataLength);

                        HandleFeatureReportDataReceived(data2);
                    }
                }
                catch
                {
                }
            }
            else
            {
                Logger.Default.Log(LoggerFlags.CriticalException, DateTime.Now + ": Get Feature Failed! Win32 Error Code =  " + Marshal.GetLastWin32Error());
            }
            return isSuccess;
        }



        /// <summary>
        /// Returns a new array exactly m_featureReportLength long, with data copied to the front
        /// and the rest left zero. Data as long as the report is copied whole; longer data throws.
        /// </summary>
        protected byte[] BuildFeatureReportData(byte[] data)
        {
            byte[] pData = new byte[m_featureReportLength];
            if (data.Length <= m_featureReportLength)
            {
                Array.Copy(data, pData, data.Length);
            }
            else
            {
                throw new Exception("DATA length is large then the report size.");
            }
            return pData;
        }

        /// <summary>
        /// Output counterpart of BuildFeatureReportData, sized by m_outputReportLength. A device
        /// with no output report has length 0, so any non-empty data throws here.
        /// </summary>
        protected byte[] BuildOutputReportData(byte[] data)
        {
            byte[] pData = new byte[m_outputReportLength];
            if (data.Length <= m_outputReportLength)
            {
                Array.Copy(data, pData, data.Length);
            }
            else
            {
                throw new Exception("DATA length is large then the report size.");
            }
            return pData;
        }

        /// <summary>
        /// Hooks for subclasses; the base versions do nothing. Input reports arrive through
        /// inputQueue actions, feature reports from GetFeatureReport, and state changes from
        /// SetConnected.
        /// </summary>
        protected virtual void HandleFeatureReportDataReceived(byte[] data)
        {

        }


        protected virtual void HandleInputReportDataReceived(byte[] data)
        {
        }

        protected virtual void HandleStateChanged(Boolean isConnected)
        {

        }

        /// <summary>
        /// Returns the index in nPidArray of the first product ID whose lowercase
        /// "vid_xxxx&amp;pid_xxxx" text appears in the path, or -1 if none does. Example: nVid
        /// 0x801 with nPidArray {0x10, 0x2A} builds vid_0801&amp;pid_0010 and then
        /// vid_0801&amp;pid_002a, so a path containing the second returns 1. The search is
        /// case-sensitive, and a null path or null array ends in the catch and returns -1.
        /// </summary>
        public static int getDevicePidIndex(string strDevicePath, ushort nVid, ushort[] nPidArray)
        {
            int nIdx = -1;

            try
            {
                for (int i = 0; i < nPidArray.Length; i++)
                {
                    string vidPid = string.Format("vid_{0:x4}&pid_{1:x4}", nVid, nPidArray[i]);
                    if (strDevicePath.IndexOf(vidPid) >= 0)
                    {
                        nIdx = i;
                        break;
                    }
                }
            }
            catch (Exception)
            {

            }
            return nIdx;
        }


        /// <summary>
        /// Walks every present HID interface, keeps those that getDevicePidIndex matches, and
        /// briefly opens each one to read display strings. The friendly name is the serial number
        /// string when the device reports one, otherwise the product string. A name that repeats an
        /// earlier entry's is rebuilt from the product string plus a counter.
        /// </summary>
        internal static List<HIDDeviceInformation> FindDevices(ushort nVid, ushort[] nPidArray)
        {
            List<HIDDeviceInformation> lstDeviceInfo = new List<HIDDeviceInformation>();
            uint memberIndex = 0;

            Guid gHid;
            HidD_GetHidGuid(out gHid);

            const UInt32 DIGCF_PRESENT = 0x12;
            IntPtr hClassInfoSet = SetupDiGetClassDevs(ref gHid, null, IntPtr.Zero, DIGCF_PRESENT);
            try
            {
                DevInfoData da = new DevInfoData();
                // Both Size fields must hold their struct's size before the SetupDi calls, which
                // check it.
                da.Size = (uint)Marshal.SizeOf(da);
                DeviceInterfaceData did = new DeviceInterfaceData();

                did.Size = Marshal.SizeOf(did);
                // memberIndex advances until no interface remains, and the same index fetches the
                // device info for that interface.
                for (; SetupDiEnumDeviceInterfaces(hClassInfoSet, 0, ref gHid, memberIndex, ref did); memberIndex++)
                {
                    SetupDiEnumDeviceInfo(hClassInfoSet, memberIndex, ref da);

                    string strDevicePath = Win32DeviceHelper.GetDevicePath(hClassInfoSet, ref did);
                    int pidIdx = getDevicePidIndex(strDevicePath, nVid, nPidArray);
                    if (pidIdx >= 0)
                    {
                        HIDDeviceInformation devInfo = new HIDDeviceInformation();

                        DevPropKey propKey = new DevPropKey();
                        propKey.fmtid = new Guid(0x4340a6c5, 0x93fa, 0x4706, 0x97, 0x2c, 0x7b, 0x64, 0x80, 0x08, 0xa5, 0xa7); //4340a6c5-93fa-4706-972c-7b648008a5a7
                        propKey.pid = 2;
                        UInt32 pType = 0;
                        byte[] buffer = new byte[16];
                        uint requiredSize = 16;

                        SetupDiGetDevicePropertyW(hClassInfoSet, ref da, ref propKey, ref pType, buffer, 16, ref requiredSize, 0);

                        devInfo.DevicePath = strDevicePath;
                        devInfo.ProductId = nPidArray[pidIdx];


                        // A separate short-lived handle, closed right after the string reads; it
                        // is independent of the handle any open PPHIDDevice holds.
                        IntPtr hHandle = CreateFile(strDevicePath, GENERIC_READ | GENERIC_WRITE, 3, IntPtr.Zero, 3, FILE_FLAG_OVERLAPPED, IntPtr.Zero);


                        // Waits 100 ms for each matching device before querying strings, so
                        // enumeration time grows with the number of matches.
                        System.Threading.Thread.Sleep(100);

                        StringBuilder sbuff = new StringBuilder(128);
                        if (HidD_GetProductString(hHandle, sbuff, 128) != false)
                        {
                            devInfo.FriendlyName = sbuff.ToString();
                        }

                        // Keeps the product string, because sbuff is reused next for the serial
                        // number, so it can be used to build numbered names for duplicates.
                        string productName = sbuff.ToString();

                        if (HidD_GetSerialNumberString(hHandle, sbuff, 128) != false)
                        {
                            devInfo.FriendlyName = sbuff.ToString();
                        }

                        CloseHandle(hHandle);


                        // Each earlier entry with the same name bumps the counter and renames this
                        // one, and the new name is then compared against the remaining entries.
                        // Example: with entries "A" and "P 1" and a new device named "A" whose
                        // product is "P", the first match gives "P 1" and the second gives "P 2".
                        int nameCount = 0;
                        foreach (var item in lstDeviceInfo)
                        {
                            if (item.FriendlyName == devInfo.FriendlyName)
                            {
                                nameCount++;
                                devInfo.FriendlyName = productName + " " + nameCount;
                            }
                        }

                        lstDeviceInfo.Add(devInfo);
                    }


                }
            }
            finally
            {
                // Releases the device information set even if enumeration throws.
                SetupDiDestroyDeviceInfoList(hClassInfoSet);
            }
            return lstDeviceInfo;
        }
    }
}
