/*
 * Runs as a Windows service that keeps a USB card reader connected and forwards each card read to
 * a remote tokenizer over WCF. A background thread calls ConnectDevice every ten seconds.
 * ConnectDevice tries the SCRA library path and the IDevice SDK path, and the m_isOlderTelsalio
 * and m_isDynaFlex flags, set as devices are listed and matched, decide which path is kept.
 * startCardRead, handed to a registry watcher, begins a transaction on the chosen path. Results
 * arrive in OnDataReceived for swipes, or in OnARQCReceived (directly or through OnEvent) for chip
 * data. Both read facility settings from the registry, fill a CardSwipeReceivedObject and call
 * SendCardSwipe with a SecurityHeader attached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Diagnostics;
using System.ServiceProcess;
using System.Reflection;
using System.Xml.Serialization;
using MTSCRANET;
using FENLAFEN;
using System.Management;
using System.Threading;
using System.Threading.Tasks;
using System.ServiceModel;
using SharedLibrary;
using SharedLibrary.Log4Net;
using TLV;
using MTUSDKNET;

namespace syvaria.Tokenizer.TelsalioSwipeService
{
    /// <summary>
    /// IEventSubscriber lets the SDK deliver device events to OnEvent once subscribeAll(this) has
    /// been called in dynaFlexConnect or readDynaFlexCard.
    /// </summary>
    public class Service : ServiceBase, IEventSubscriber
    {
        #region Variables 

        /// <summary>
        /// IntPtr is 4 bytes in a 32-bit process and 8 in a 64-bit one, so 8 * 8 == 64 marks a
        /// 64-bit process.
        /// </summary>
        public static readonly bool Is64Bit = IntPtr.Size * 8 == 64;
        public static readonly string RegistryPath = SharedLibrary.Setting.RegistryPath;
        private delegate void deviceListDispatcher(List<MTDeviceInformation> deviceList);
        private delegate void updateStateDispatcher(MTConnectionState state);
        /// <summary>
        /// Keeps ThreadLoop repeating; OnStop clears it, and the loop ends after its current
        /// ten-second sleep.
        /// </summary>
        bool _bServiceStarted = false;
        bool _bRegistrywatcherStarted = false;
        /// <summary>
        /// Set when a transaction is started and cleared in the finally of OnARQCReceived. If it is
        /// still set when another read is requested, the running transaction is cancelled before
        /// the new one starts.
        /// </summary>
        bool _bEMVReadInProgress = false;
        /// <summary>
        /// Limits a read request to one reconnect-and-retry in readEMV and readDynaFlexCard: the
        /// retry call sees it set and returns instead of reconnecting again.
        /// </summary>
        bool _battemptReconnectForSwipeTrigger = false;

        // older telsalio SCRA
        private MTSCRA m_SCRA = null;
        private MTDeviceInformation m_device = null;
        private MTConnectionState m_connectionState = MTConnectionState.Disconnected;
        /// <summary>
        /// Holds the third byte of the device's reply to the format request, taken in
        /// OnDeviceResponse; stays 0 until such a reply arrives.
        /// </summary>
        int m_emvMessageFormat = 0;
        /// <summary>
        /// True only while the format request is outstanding, so OnDeviceResponse consumes exactly
        /// the next response and ignores all others.
        /// </summary>
        bool m_emvMessageFormatRequestPending = false;
        /// <summary>
        /// Set by updateDeviceList once the SCRA library lists any device. It makes ConnectDevice
        /// skip the IDevice path and startCardRead use readEMV.
        /// </summary>
        bool m_isOlderTelsalio = false;

        // new dynaflex maggie etc
        bool m_isDynaFlex = false;
        /// <summary>
        /// Filled from CoreAPI.getDeviceList only while null or empty; mDevice is picked from it
        /// and then kept.
        /// </summary>
        protected List<IDevice> mDeviceList = null;
        protected IDevice mDevice = null;
        protected ITransaction mTransaction = null;

        Thread _thread;
        ManagementEventWatcher insertWatcher;
        ManagementEventWatcher removeWatcher;

        #endregion Variables

        // Thread processing variables
        private System.ComponentModel.IContainer components;
        MTConnectionType m_connectionType = MTConnectionType.Unknown;
        /// <summary>
        /// These three flags are rewritten by matchDevice for each matched device name and combined
        /// into a bit mask by getCardTypeValue.
        /// </summary>
        bool m_enableSwipe = true;
        bool m_enableChip = true;
        bool m_enableContactless = false;

        private SharedLibrary.Log4Net.ILogService logService;

        #region WindowsService
        /// <summary>
        /// Constructor
        /// </summary>
        public Service()
        {
            m_connectionType = MTConnectionType.USB;
            m_enableSwipe = true;
            m_enableChip = true;
            logService = new SharedLibrary.Log4Net.FileLogService(typeof(Service));
            InitializeComponent();

            // The USB watchers and the registry watcher start here in the constructor, so they
            // exist in both the debugger and the service run modes, before OnStart runs.
            initDeviceWatchers();

            // startCardRead is passed to the registry helper with the InitiateCCReadDT key. Apart
            // from the single retry inside readEMV and readDynaFlexCard, no code in this class
            // starts a read itself.
            RegistryHelper.RegistryWatcher(ref _bRegistrywatcherStarted, RegistryHelper.RegKey.InitiateCCReadDT, startCardRead);
        }

        /// <summary>
        /// Windows Service Start.
        /// </summary>
        /// <param name="args"></param>
        protected override void OnStart(string[] args)
        {
            _bServiceStarted = true;
            StartCCSwipe();
        }

        /// <summary>
        /// Windows Service Stop.
        /// </summary>
        protected override void OnStop()
        {
            // Closes both reader paths. The loop thread is not joined; it exits after its current
            // sleep once the flag below is cleared.
            if (m_SCRA != null)
            {
                //disconnect from the device
                m_SCRA.closeDevice();
                m_SCRA = null;
            }
            // The null-conditional calls make this a no-op when no IDevice was ever chosen or it
            // has no control object.
            mDevice?.getDeviceControl()?.close();
            logService.Info("Stopping Service");
            _bServiceStarted = false;
        }
        #endregion Windows Service
        /// <summary>
        /// This will begin the service
        /// </summary>
        internal void StartCCSwipe()
        {
            logService.Info("Starting Service");
            // Each call starts one more loop thread, and every loop shares the same device fields.
            // It is therefore called once per run: from OnStart, or from Main under a debugger.
            _thread = new Thread(ThreadLoop) { Name = "TelsalioSwipeServiceLoop" };
            _thread.Start();
        }

        [System.Reflection.Obfuscation(Feature = "msil encryption",
    Exclude = false)]
        private void ThreadLoop()
        {
            logService.Info("Device connection loop started");
            // Set here as well so the loop also runs when started from Main, where OnStart is
            // never called.
            _bServiceStarted = true;
            // MinValue makes the first error and the first keep-alive message log immediately.
            DateTime lastTimeError = DateTime.MinValue;
            DateTime lastTimeStayAlive = DateTime.MinValue;
            do
            {
                try
                {
                    ConnectDevice();
                }
                catch (Exception ex)
                {
                    // Errors are logged at most once every five minutes. For example, an error at
                    // 10:00 is logged, repeats from 10:00:10 through 10:04:50 are dropped, and the
                    // first one after 10:05 is logged.
                    if (lastTimeError.AddMinutes(5) < DateTime.Now)
                    {
                        logService.Error(string.Format("Error connecting device.\n{0}\n{1}", ex.Message, ex.StackTrace));
                        lastTimeError = DateTime.Now;
                    }
                }
                finally
                {
                    // Runs after success and after failure alike, so this message is written about
                    // hourly whether or not ConnectDevice threw.
                    if (lastTimeStayAlive.AddMinutes(60) < DateTime.Now)
                    {
                        logService.Info("Device appears to be connected");
                        lastTimeStayAlive = DateTime.Now;
                    }
                }
                // Ten seconds pass between connection attempts. ConnectDevice does no device work
                // when the chosen reader is already connected.
                Thread.Sleep(10000);
            } while (_bServiceStarted);

            logService.Info("Service Stopped");
        }

        private void ConnectDevice()
        {
            // While neither flag is set, both paths are tried on each pass. Once updateDeviceList
            // sets m_isOlderTelsalio the IDevice path is skipped, and once matchDevice sets
            // m_isDynaFlex the SCRA path is skipped.
            if (!m_isDynaFlex)
                olderTelsalioConnect();
            if (!m_isOlderTelsalio)
                dynaFlexConnect();
        }

        #region Event handlers
        protected void OnDeviceList(object sender, MTConnectionType connectionType, List<MTDeviceInformation> deviceList)
        {
            updateDeviceList(deviceList);
        }

        protected void OnDeviceConnectionStateChanged(object sender, MTConnectionState state)
        {
            updateState(state);
        }

        /// <summary>
        /// Example: data "000102" gives bytes 00 01 02, so the length-3 check and the 00 01 prefix
        /// pass and m_emvMessageFormat becomes 2. Any other reply leaves the previous format in
        /// place. The pending flag is cleared before parsing, so one reply is consumed either way.
        /// </summary>
        protected void OnDeviceResponse(object sender, string data)
        {
            if (m_emvMessageFormatRequestPending)
            {
                m_emvMessageFormatRequestPending = false;
                byte[] byteArray = TLVParser.getByteArrayFromHexString(data);

                if (byteArray.Length == 3 && byteArray[0] == 0x00 && byteArray[1] == 0x01)
                {
                    m_emvMessageFormat = byteArray[2];
                }
            }
        }

        protected void OnCardDataStateChanged(object sender, MTCardDataState state)
        {
            switch (state)
            {
                case MTCardDataState.MSR_Data_Ready:
                    break;
                case MTCardDataState.MSR_Data_Error:
                    break;
                case MTCardDataState.MSR_Data_BeingSent:
                    break;
            }
        }

        /// <summary>
        /// Handles the SCRA swipe event. It rejects empty reads, then sends the three track values
        /// as bytes together with the facility settings. Web errors and other errors are logged
        /// separately, and nothing is rethrown into the library.
        /// </summary>
        protected void OnDataReceived(object sender, IMTCardData cardData)
        {
            string _FunctionName = "OnDataReceived";
            logService.Info(string.Format("{0} - Swipe Detected", _FunctionName));
            try
            {
                // A read with no track 1, no track 2 and no KSN counts as a failed swipe, and
                // nothing is sent.
                if (cardData.getTrack1() == null && cardData.getTrack2() == null && cardData.getKSN() == null)
                {
                    logService.Warn(string.Format("{0} - Swipe was unsuccessful", _FunctionName));
                    return;
                }

                // Get and validate local settings
                TokenizerService.CardSwipeReceivedObject _CardSwipe = GetFacilitySettings();
                // GetFacilitySettings leaves both fields unset unless both registry values were
                // present, so a missing registry value stops the send here.
                if (String.IsNullOrWhiteSpace(_CardSwipe.FacilityID) || String.IsNullOrWhiteSpace(_CardSwipe.FacilityAuthCode))
                {
                    logService.Warn(string.Format("{0} - FacilityID or FacilityAuthCode is unreadable or blank", _FunctionName));
                    return;
                }               
                // The reader returns these as hex strings; each is converted to bytes before being
                // placed on the request.
                _CardSwipe.KeySerialNumber = TLVParser.getByteArrayFromHexString(cardData.getKSN());
                _CardSwipe.Track1 = TLVParser.getByteArrayFromHexString(cardData.getTrack1());
                _CardSwipe.Track2 = TLVParser.getByteArrayFromHexString(cardData.getTrack2());
                // The same 30000 ms value is set on chip reads in OnARQCReceived.
                _CardSwipe.CardSwipeWaitMS = 30000;

                // Send Request
                try
                {
                    // ServicePointManager.SecurityProtocol is process-wide, so this setting also
                    // applies to every other HTTP connection the process opens afterward.
                    System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
                    // The OperationContextScope makes OperationContext.Current point at this
                    // client's channel, so the header added inside it goes on this SendCardSwipe
                    // message only. Both the scope and the client are disposed when the call
                    // returns or throws.
                    using (TokenizerService.CCSwiperClient _Client = GetCCSwiperClient())
                    using (new OperationContextScope(_Client.InnerChannel))
                    {
                        OperationContext.Current.OutgoingMessageHeaders.Add(new SecurityHeader());
                        TokenizerService.CardSwipeReturnObject _Result = _Client.SendCardSwipe("SERVICE-THUMBPRINT-PLACEHOLDER", _CardSwipe);
                        logService.Info(string.Format("{0} - Service Response - Status: {1}; Type: {2}; Last4: {3}",
                            _FunctionName, _Result.TokenizerTransactionStatus, _Result.TokenizerResponseType.ToString(), _Result.Last4));
                    }
                }
                catch (Exception ex)
                {
                    // Logs the innermost exception, found through GetBaseException, instead of the
                    // outer wrapper.
                    Exception exBase = ex;
                    if (ex.InnerException != null) exBase = ex.GetBaseException();
                    logService.Error(string.Format("{0} - Exception occured during web request:\n{1}\n{2}", _FunctionName, exBase.Message, exBase.StackTrace));
                }
            }
            catch (Exception ex)
            {
                // Catches failures outside the web call, such as hex conversion or registry reads,
                // so no exception from this handler reaches the reader library's event callback.
                Exception exBase = ex;
                if (ex.InnerException != null) exBase = ex.GetBaseException();
                logService.Error(string.Format("{0} - Exception occured during swipe:\n{1}\n{2}", _FunctionName, exBase.Message, exBase.StackTrace));
            }
        }

        protected void OnEMVCommandResult(object sender, byte[] data)
        {
        }

        /// <summary>
        /// Called by the SCRA OnARQCReceived event and by OnEvent for large SDK receipts. It parses
        /// the TLV payload into a tag dictionary, takes the KSN from DFDF56 or falls back to
        /// DFDF54, and sends the KSN with the DFDF59 bytes to the tokenizer.
        /// </summary>
        protected void OnARQCReceived(object sender, byte[] data)
        {
            string _FunctionName = "OnARQCReceived";
            logService.Info("EMV read Detected");
            try
            {
                if (data == null)
                {
                    logService.Warn(string.Format("{0} - EMV read was null", _FunctionName));
                    return;
                }

                Dictionary<string, string> dictTags = TLVParser.parseEMVData(data, true);
                // No parsed tags means the payload did not yield usable TLV, and nothing is sent.
                if (dictTags.Count == 0)
                {
                    logService.Warn(string.Format("{0} - EMV read was unsuccessful", _FunctionName));                    
                    return;
                }

                // Grab the data
                string _HashedUUID = TLVParser.getTagValue(dictTags, "DFDF25");
                byte[] _HashedUUIDData = TLVParser.getByteArrayFromHexString(_HashedUUID);

                string _KSN = TLVParser.getTagValue(dictTags, "DFDF56");
                byte[] _SerialNumber = TLVParser.getByteArrayFromHexString(_KSN);

                string _Track2Equivalent = TLVParser.getTagValue(dictTags, "DFDF55");
                byte[] _Track2Data = TLVParser.getByteArrayFromHexString(_Track2Equivalent);

                string _NameEncoding = TLVParser.getTagValue(dictTags, "DFDF58");
                byte[] _NameData = TLVParser.getByteArrayFromHexString(_NameEncoding);

                string _EMV = TLVParser.getTagValue(dictTags, "DFDF59");
                byte[] _EMVData = TLVParser.getByteArrayFromHexString(_EMV);

                // Removing every '0' and testing for blank catches an empty or all-zero KSN. For
                // example, "00000000000000000000" becomes "", so DFDF54 is tried. If that one is
                // also blank or all zeros, the read is logged and dropped.
                if (String.IsNullOrWhiteSpace(_KSN.Replace("0", "")))
                {
                    string _KSN2 = TLVParser.getTagValue(dictTags, "DFDF54");
                    byte[] _SerialNumber2 = TLVParser.getByteArrayFromHexString(_KSN2);

                    if (!String.IsNullOrWhiteSpace(_KSN2.Replace("0", "")))
                    {
                        _KSN = _KSN2;
                        _SerialNumber = _SerialNumber2;
                    }
                    else
                    {
                        logService.Warn(string.Format("{0} - Failed to get KSN {1} | {2}", _FunctionName, _KSN, _KSN2));
                        return;
                    }
                }

                // Get and validate local settings
                TokenizerService.CardSwipeReceivedObject _CardSwipe = GetFacilitySettings();
                // As in OnDataReceived, missing facility settings stop the send; the in-progress
                // flag is still cleared in the finally below.
                if (String.IsNullOrWhiteSpace(_CardSwipe.FacilityID) || String.IsNullOrWhiteSpace(_CardSwipe.FacilityAuthCode))
                {
                    logService.Warn(string.Format("{0} - FacilityID or FacilityAuthCode is unreadable or blank", _FunctionName));
                    return;
                }          
              
                // Only the KSN and the DFDF59 bytes go on the request here; the track fields that
                // OnDataReceived fills are left unset.
                _CardSwipe.KeySerialNumber = _SerialNumber;
                _CardSwipe.EMV = _EMVData;
                _CardSwipe.CardSwipeWaitMS = 30000;

                // Send Request
                try
                {
                    System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
                    using (TokenizerService.CCSwiperClient _Client = GetCCSwiperClient())
                    using (new OperationContextScope(_Client.InnerChannel))
                    {
                        OperationContext.Current.OutgoingMessageHeaders.Add(new SecurityHeader());
                        TokenizerService.CardSwipeReturnObject _Result = _Client.SendCardSwipe("SERVICE-THUMBPRINT-PLACEHOLDER", _CardSwipe);
                        logService.Info(string.Format("{0} - Service Response - Status: {1}; Type: {2}; Last4: {3}",
                            _FunctionName, _Result.TokenizerTransactionStatus, _Result.TokenizerResponseType.ToString(), _Result.Last4));
                    }
                }
                catch (Exception ex)
                {
                    Exception exBase = ex;
                    if (ex.InnerException != null) exBase = ex.GetBaseException();
                    logService.Error(string.Format("{0} - Exception occured during web request:\n{1}\n{2}", _FunctionName, exBase.Message, exBase.StackTrace));
                }
            }
            catch (Exception ex)
            {
                Exception exBase = ex;
                if (ex.InnerException != null) exBase = ex.GetBaseException();
                logService.Error(string.Format("{0} - Exception occured during response:\n{1}\n{2}\n{3}", _FunctionName, ex.Message, exBase.Message, exBase.StackTrace));
            }
            finally
            {
                // Runs on every exit, including the early returns, so a later read request doesn't
                // try to cancel a transaction that has already finished.
                _bEMVReadInProgress = false;
                logService.Info("EMV read Completed");
            }
        }

        protected void OnDeviceExtendedResponse(object sender, string data)
        {
            processDeviceExtendedResponse(data);
        }


        protected void processDeviceExtendedResponse(string data)
        {

        }

        protected void OnTransactionStatus(object sender, byte[] data)
        {
        }


        #endregion Event handlers


        #region Helper methods


        /// <summary>
        /// Build Acquirer Response 
        /// </summary>
        /// <param name="deviceSN"></param>
        /// <param name="arc"></param>
        /// <returns></returns>
        protected byte[] buildAcquirerResponseFormat0(byte[] deviceSN, byte[] arc)
        {
            // Builds a length-prefixed F9 container: the device serial under tag DFDF25, then the
            // FA header, then the response code bytes. Returns null when deviceSN is null or
            // empty. Example with an 8-byte serial and a 2-byte arc: totalLength = 4 + 4 + 8 + 4 +
            // 2 = 22, the first two bytes hold 20 (0x00 0x14), then come F9 and 18 (0x12).
            byte[] acquirerResponse = null;

            int deviceSNLength = 0;

            if (deviceSN != null)
                deviceSNLength = deviceSN.Length;

            if (deviceSNLength > 0)
            {
                // Lengths are written as single bytes, so the serial must stay under 256 bytes.
                // tag2 has a fixed layout and adds 4 bytes.
                byte[] tag1 = new byte[] { 0xDF, 0xDF, 0x25, (byte)deviceSNLength };
                byte[] tag2 = new byte[] { 0xFA, 0x06, 0x70, 0x04 };
                int totalLength = 4 + tag1.Length + deviceSNLength + tag2.Length + arc.Length;
                acquirerResponse = new byte[totalLength];
                int i = 0;
                // The outer length excludes its own two bytes, and the F9 length also excludes the
                // F9 tag and its length byte; this is why 2 is subtracted twice.
                totalLength = totalLength - 2;
                acquirerResponse[i++] = (byte)((totalLength >> 8) & 0xFF);
                acquirerResponse[i++] = (byte)(totalLength & 0xFF);
                totalLength = totalLength - 2;
                acquirerResponse[i++] = 0xF9;
                acquirerResponse[i++] = (byte)totalLength;
                System.Array.Copy(tag1, 0, acquirerResponse, i, tag1.Length); i = i + tag1.Length;
                System.Array.Copy(deviceSN, 0, acquirerResponse, i, deviceSN.Length); i = i + deviceSN.Length;
                System.Array.Copy(tag2, 0, acquirerResponse, i, tag2.Length); i = i + tag2.Length;
                if (arc != null)
                    System.Array.Copy(arc, 0, acquirerResponse, i, arc.Length);
            }
            return acquirerResponse;
        }

        /// <summary>
        /// Works like format 0 but adds a MAC KSN under DFDF54 and a MAC encryption type under
        /// DFDF55 before the serial, and pads to a multiple of 8 bytes. Any of the first three
        /// arrays may be null, which writes its tag with length 0 and no value.
        /// </summary>
        protected byte[] buildAcquirerResponseFormat1(byte[] macKSN, byte[] macEncryptionType,
            byte[] deviceSN, byte[] arc)
        {
            byte[] acquirerResponse = null;
            int macKSNLength = 0, macEncryptionTypeLength = 0, deviceSNLength = 0;

            if (macKSN != null)
                macKSNLength = macKSN.Length;
            if (macEncryptionType != null)
                macEncryptionTypeLength = macEncryptionType.Length;
            if (deviceSN != null)
                deviceSNLength = deviceSN.Length;

            byte[] tag1 = new byte[] { 0xDF, 0xDF, 0x54, (byte)macKSNLength };
            byte[] tag2 = new byte[] { 0xDF, 0xDF, 0x55, (byte)macEncryptionTypeLength };
            byte[] tag3 = new byte[] { 0xDF, 0xDF, 0x25, (byte)deviceSNLength };
            byte[] tag4 = new byte[] { 0xFA, 0x06, 0x70, 0x04 }; ;

            int totalLength = 4 + tag1.Length + macKSNLength + tag2.Length + macEncryptionTypeLength + tag3.Length + deviceSNLength + tag4.Length + arc.Length;
            int remainder = 0;

            // Example with a 10-byte MAC KSN, a 1-byte encryption type, an 8-byte serial and a
            // 2-byte arc: totalLength = 4 + 4 + 10 + 4 + 1 + 4 + 8 + 4 + 2 = 41. Since 41 % 8 = 1,
            // remainder = 7 and requestSize = 41 + 7 + 4 = 52.
            if (totalLength % 8 > 0)
                remainder = 8 - (totalLength % 8);

            // Bytes past the copied data, meaning the padding plus four more, stay zero because a
            // new byte array starts zeroed.
            int requestSize = totalLength + remainder + 4;

            acquirerResponse = new byte[(requestSize)];
            var i = 0;

            // In the example the outer length is 52 - 2 = 50 (0x00 0x32). The F9 length written
            // next is 41 - 4 = 37 and covers only the tags, not the padding.
            acquirerResponse[i++] = (byte)(((requestSize - 2) >> 8) & 0xFF);
            acquirerResponse[i++] = (byte)((requestSize - 2) & 0xFF);
            acquirerResponse[i++] = 0xF9;
            acquirerResponse[i++] = (byte)(totalLength - 4);
            Array.Copy(tag1, 0, acquirerResponse, i, tag1.Length); i = i + tag1.Length;
            if (macKSN != null)
            {
                Array.Copy(macKSN, 0, acquirerResponse, i, macKSN.Length); i = i + macKSN.Length;
            }
            Array.Copy(tag2, 0, acquirerResponse, i, tag2.Length); i = i + tag2.Length;
            if (macEncryptionType != null)
            {
                Array.Copy(macEncryptionType, 0, acquirerResponse, i, macEncryptionType.Length); i = i + macEncryptionType.Length;
            }
            Array.Copy(tag3, 0, acquirerResponse, i, tag3.Length); i = i + tag3.Length;
            if (deviceSN != null)
            {
                Array.Copy(deviceSN, 0, acquirerResponse, i, deviceSN.Length); i = i + deviceSN.Length;
            }
            Array.Copy(tag4, 0, acquirerResponse, i, tag4.Length); i = i + tag4.Length;
            if (arc != null)
            {
                Array.Copy(arc, 0, acquirerResponse, i, arc.Length);
            }

            return acquirerResponse;
        }

        /// <summary>
        /// Sets the reader capability flags from a device name. Names compared through ToUpper
        /// enable either chip plus swipe or swipe only. The third group is matched by a
        /// case-sensitive Contains and marks an IDevice reader. Every branch returns true, so both
        /// callers take the first listed device, and the flags reflect that device's name.
        /// </summary>
        protected bool matchDevice(string name)
        {
            // we know the name of the device we are connecting to.

            if (name.ToUpper() == "B441789" || name.ToUpper() == "B4824AA")
            {
                m_isDynaFlex = false;
                m_enableContactless = false;
                m_enableChip = true;
                m_enableSwipe = true;
                return true;
            }

            if (name.ToUpper() == "B36A547")
            {
                m_isDynaFlex = false;
                m_enableContactless = false;
                m_enableChip = false;
                m_enableSwipe = true;
                return true;
            }

            // Only this branch sets m_isDynaFlex, which makes ConnectDevice stop trying the SCRA
            // path.
            if(name.Contains("DynaFlex") || name.Contains("B5204AE") || name.Contains("B62CA80"))
            {
                m_isDynaFlex = true;
                m_enableContactless = false;
                m_enableChip = true;
                m_enableSwipe = true;
                return true;
            }

            // An unknown name falls back to chip plus swipe on the SCRA path and is logged, yet
            // still counts as a match.
            m_isDynaFlex = false;
            m_enableContactless = false;
            m_enableChip = true;
            m_enableSwipe = true;

            logService.Error("Device name does not match: " + name);
            return true;
        }

        /// <summary>
        /// Setup the Event Handlers.
        /// </summary>
        protected void setupTelsalioEventsAndDeviceList()
        {
            // Each call creates a new MTSCRA and attaches every handler this class uses. Events
            // reach this service only from an instance built here.
            m_SCRA = new MTSCRA();
            m_SCRA.OnDeviceList += new MTSCRA.DeviceListHandler(OnDeviceList);
            m_SCRA.OnDeviceConnectionStateChanged += new MTSCRA.DeviceConnectionStateHandler(OnDeviceConnectionStateChanged);
            m_SCRA.OnCardDataState += new MTSCRA.CardDataStateHandler(OnCardDataStateChanged);
            m_SCRA.OnDataReceived += new MTSCRA.DataReceivedHandler(OnDataReceived);
            m_SCRA.OnDeviceResponse += new MTSCRA.DeviceResponseHandler(OnDeviceResponse);
            m_SCRA.OnDeviceExtendedResponse += new MTSCRA.DeviceExtendedResponseHandler(OnDeviceExtendedResponse);
            m_SCRA.OnARQCReceived += new MTSCRA.ARQCReceivedHandler(OnARQCReceived);
        }

        /// <summary>
        /// Runs only when dynaFlexConnect has just fetched a list. matchDevice accepts the first
        /// device, which becomes mDevice and sets the capability flags from its name. Exceptions
        /// are logged and leave mDevice unchanged.
        /// </summary>
        protected void updateDynaFlexDeviceList()
        {
            try
            {
                if (mDeviceList != null)
                {
                    if (mDeviceList.Count > 0)
                    {
                        foreach (IDevice aDevice in mDeviceList)
                        {
                            if (matchDevice(aDevice.Name))
                            {
                                mDevice = aDevice;
                                break;
                            }
                        }

                        if (mDevice == null)
                            mDevice = mDeviceList[0];
                    }
                }
            }
            catch (Exception Error)
            {
                logService.Error("Error updating DeviceList: " + Error.Message);
            }
        }

        /// <summary>
        /// Handles the SCRA device-list event. The first listed device becomes m_device, and any
        /// non-empty list sets m_isOlderTelsalio, which from then on keeps ConnectDevice on the
        /// SCRA path. An empty list changes nothing.
        /// </summary>
        protected void updateDeviceList(List<MTDeviceInformation> deviceList)
        {
            try
            {
                if (deviceList.Count > 0)
                {
                    foreach (MTDeviceInformation aDevice in deviceList)
                    {
                        if (matchDevice(aDevice.Name))
                        {
                            m_device = aDevice;
                            break;
                        }
                    }

                    if (m_device == null)
                        m_device = deviceList[0];

                    m_isOlderTelsalio = true;
                }
            }
            catch (Exception Error)
            {
                logService.Error("Error updating DeviceList: " + Error.Message);
            }
        }

        /// <summary>
        /// Change the state of the device
        /// </summary>
        /// <param name="state"></param>
        private void updateState(MTConnectionState state)
        {
            // The state is stored before the switch, so olderTelsalioConnect sees it even if the
            // device queries below throw; the empty catch swallows those exceptions.
            m_connectionState = state;

            try
            {
                switch (m_connectionState)
                {
                    case MTConnectionState.Disconnected:
                        break;

                    case MTConnectionState.Connected:
                        string deviceInfo = String.Empty;

                        if (m_SCRA.isDeviceEMV())
                        {
                            deviceInfo += "This device supports EMV. ";

                            // The request runs in the background after a one-second delay, so the
                            // log line below is written before the format is known.
                            requestEMVMessageFormat();
                        }

                        if (m_SCRA.isDeviceOEM())
                        {
                            deviceInfo += "This device is OEM.";
                        }

                        // Logs the device name when m_device is set, otherwise an empty name.
                        logService.Info("Telsalio connected " + ((m_device?.ToString() != null) ? m_device.Name : String.Empty) + " "
                                    + ((deviceInfo.Length > 0) ? " - " + deviceInfo : String.Empty));

                        break;

                    case MTConnectionState.Connecting:
                        break;

                    case MTConnectionState.Disconnecting:
                        break;

                    case MTConnectionState.Error:
                        break;
                }
            }
            catch { }            
        }

        /// <summary>
        /// Connects through the SCRA library when it reports no device or the last state event was
        /// Disconnected. It requests a device list and returns if the state is already Connected.
        /// Otherwise it opens the device at m_device's address, which is empty until OnDeviceList
        /// has picked a device.
        /// </summary>
        private void olderTelsalioConnect()
        {
            // for devices with SCRA software support
            if (m_SCRA == null)
            {
                m_SCRA = new MTSCRA();
                setupTelsalioEventsAndDeviceList();
            }

            if (!m_SCRA.isDeviceConnected() || m_connectionState == MTConnectionState.Disconnected)
            {
                //if device not connected, scan for devices to connect.
                m_SCRA.requestDeviceList(m_connectionType);

                if (m_connectionState == MTConnectionState.Connected)
                    return;

                logService.Info("Connecting to device...");
                m_SCRA.setConnectionType(m_connectionType);

                String address = getAddress();

                m_SCRA.setAddress(address);

                m_SCRA.openDevice();
            }
        }

        /// <summary>
        /// Connects through the IDevice SDK. The device list is fetched only while empty, mDevice
        /// is kept once chosen, and a connected device is left alone, so a pass with a connected
        /// reader does no work.
        /// </summary>
        private void dynaFlexConnect()
        {
            // for device without SCRA Driver support
            if (mDeviceList == null || mDeviceList.Count == 0)
            {
                mDeviceList = CoreAPI.getDeviceList();
                updateDynaFlexDeviceList();
            }

            if (mDevice == null)
                return;

            if (mDevice.getConnectionState() == ConnectionState.Connected)
                return;

            logService.Info("Connecting to dynaflex device...");

            IDeviceControl control = mDevice.getDeviceControl();

            if (control != null)
            {
                // The subscriber is removed before being added again, so repeated connect attempts
                // leave this service registered once for OnEvent.
                mDevice.unsubscribeAll(this);
                mDevice.subscribeAll(this);
                control.open();
                // The configuration write runs after every open. Its result is only logged and
                // does not stop the connection.
                setDeviceDrivenSignatureCaptureOID();
            }
        }

        /// <summary>
        /// Returns an empty string when no SCRA device has been chosen yet.
        /// </summary>
        private String getAddress()
        {
            String address = "";

            MTDeviceInformation deviceInformation = m_device;

            if (deviceInformation != null)
            {
                address = deviceInformation.Address;
            }

            return address;
        }

        /// <summary>
        /// Request EMV Message type
        /// </summary>
        private void requestEMVMessageFormat()
        {
            // the wait is needed if the reader needs to switch between EMV and HID
            Task.Factory.StartNew(async () =>
            {
                // The outer task is not awaited, so updateState returns at once; the command is
                // sent one second later on a pool thread.
                await Task.Delay(1000);

                // The flag is raised before sending, so a reply arriving during sendCommand is
                // still taken by OnDeviceResponse. A nonzero result, including the 9 returned when
                // no device is connected, lowers it again.
                m_emvMessageFormatRequestPending = true;
                if (0 != sendCommand("000168"))
                {
                    m_emvMessageFormatRequestPending = false;
                }

            });
        }

        /// <summary>
        /// Send a HID command to the attached device
        /// </summary>
        /// <param name="command"></param>
        /// <returns></returns>
        private int sendCommand(string command)
        {
            // This value is returned unchanged when no device is connected; the caller treats any
            // nonzero value as failure.
            int result = 9;

            if (m_SCRA.isDeviceConnected())
            {
                result = m_SCRA.sendCommandToDevice(command);
            }

            return result;
        }

        /// <summary>
        /// The SCRA path is checked first. With neither flag set nothing happens, which is also the
        /// outcome of a retry whose reconnect found no device.
        /// </summary>
        private void startCardRead()
        {
            if (m_isOlderTelsalio)
            {
                readEMV();
                return;
            }

            if(m_isDynaFlex)
            {
                readDynaFlexCard();
            }
        }

        /// <summary>
        /// Start card swipe transaction for Older Telsalio Reader
        /// </summary>
        private void readEMV()
        {
            // Only a connected SCRA device gets a transaction; otherwise the method reconnects
            // once and retries.
            if (m_SCRA != null && m_SCRA.isDeviceConnected())
            {
                if (_bEMVReadInProgress)
                {
                    m_SCRA.cancelTransaction();
                }

                // set flag here because this method is being called when USBControllerDevices is one terminated state found in seperate instances
                _bEMVReadInProgress = true;

                byte startStatus = 0x3c; // mandatory for swipe
                // With swipe and chip enabled and contactless off, this is 0x01 | 0x02 = 0x03; a
                // swipe-only device gives 0x01.
                byte cardType = getCardTypeValue();
                byte timeout = 0x00; // always forever - service will decided when to stop
                byte[] amount = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x15, 0x00 }; // dynamic amount is not supported, instead use hardcoded
                byte cashBack = 0x00;
                byte[] cashBackAmount = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
                byte[] supportedStatusCode = new byte[] { 0x08, 0x40 };
                byte messageFormat = 0x02; // hexadecimal format

                m_SCRA.startTransaction(startStatus, cardType, timeout, amount, cashBack, cashBackAmount, supportedStatusCode, messageFormat);
            }
            else
            {
                //This is a hack because we should be able to detect the device is in "terminated" state
                if (_battemptReconnectForSwipeTrigger)
                {
                    _battemptReconnectForSwipeTrigger = false;
                    return;
                }

                // Trace: the first call with no device sets the guard and clears both path flags,
                // so ConnectDevice tries both paths, then calls startCardRead. If the retry lands
                // here again, it sees the guard, clears it and returns.
                _battemptReconnectForSwipeTrigger = true;
                m_isDynaFlex = false;
                m_isOlderTelsalio = false;
                ConnectDevice();
                startCardRead();
            }
            // The guard is cleared after both outcomes, so the next registry trigger can retry
            // again.
            _battemptReconnectForSwipeTrigger = false;
        }

        /// <summary>
        /// Start card swipe transaction for new dynaflex device
        /// </summary>
        private void readDynaFlexCard()
        {
            // A transaction still marked as running is cancelled before a new one is built.
            if (_bEMVReadInProgress)
            {
                mDevice.cancelTransaction();
            }

            // set flag here because this method is being called when USBControllerDevices is one terminated state found in seperate instances
            _bEMVReadInProgress = true;

            var supportsMagneticStripe = true;
            var supportsEMV = true;
            var supportsNFC = false;

            mTransaction = new Transaction();
            mTransaction.Timeout = 0xff; // always forever - service will decided when to stop
            mTransaction.TransactionType = (byte)TransactionType.GOODS;
            // Swipe and chip are offered and contactless is not, matching the fixed flags just
            // above.
            mTransaction.PaymentMethods = TransactionBuilder.GetPaymentMethods(supportsMagneticStripe, supportsEMV, supportsNFC, false);
            mTransaction.Amount = "";
            mTransaction.QuickChip = true;
            mTransaction.EMVOnly = false;
            // TLV is the form OnARQCReceived parses when OnEvent forwards a receipt.
            mTransaction.EMVResponseFormat = (byte)MTUSDKNET.Constants.ResponseFormat.TLV;
            mTransaction.PreventMSRSignatureForCardWithICC = true;

            IDevice aDevice = mDevice;
            // The transaction starts only on a connected device, after re-subscribing so its
            // events reach OnEvent. Otherwise the same single reconnect-and-retry as in readEMV
            // runs.
            if (aDevice != null && mDevice.getConnectionState() == ConnectionState.Connected)
            {
                aDevice.unsubscribeAll(this);
                aDevice.subscribeAll(this);
                aDevice.startTransaction(mTransaction);
            }
            else
            {
                //This is a hack because we should be able to detect the device is in "terminated" state
                if (_battemptReconnectForSwipeTrigger)
                {
                    _battemptReconnectForSwipeTrigger = false;
                    return;
                }

                _battemptReconnectForSwipeTrigger = true;
                m_isDynaFlex = false;
                m_isOlderTelsalio = false;
                ConnectDevice();
                startCardRead();
            }
            _battemptReconnectForSwipeTrigger = false;
        }

        private byte getCardTypeValue()
        {
            // compile a card type
            byte cardType = 0x00;

            if (m_enableSwipe)
            {
                cardType |= 0x01;
            }

            if (m_enableChip)
            {
                cardType |= 0x02;
            }

            if (m_enableContactless)
            {
                cardType |= 0x04;
            }

            return cardType;
        }

        /// <summary>
        /// Initializes device plug and unplug event watchers.
        /// </summary>
        private void initDeviceWatchers()
        {
            // Watch list of usb host controller devices
            WqlEventQuery insertQuery = new WqlEventQuery("SELECT * FROM __InstanceCreationEvent WITHIN 2 WHERE TargetInstance ISA 'Win32_USBControllerDevice'");
            // WITHIN 2 makes WMI poll for new Win32_USBControllerDevice instances every two
            // seconds, and the one-second grouping interval batches events that arrive together.
            insertQuery.GroupWithinInterval = new TimeSpan(0, 0, 1);
            insertWatcher = new ManagementEventWatcher(insertQuery);
            insertWatcher.EventArrived += new EventArrivedEventHandler(DeviceInsertedEvent);
            insertWatcher.Start();

            // Uses the same polling and grouping for removed controller devices.
            WqlEventQuery removeQuery = new WqlEventQuery("SELECT * FROM __InstanceDeletionEvent WITHIN 2 WHERE TargetInstance ISA 'Win32_USBControllerDevice'");
            removeQuery.GroupWithinInterval = new TimeSpan(0, 0, 1);
            removeWatcher = new ManagementEventWatcher(removeQuery);
            removeWatcher.EventArrived += new EventArrivedEventHandler(DeviceRemovedEvent);
            removeWatcher.Start();
        }

        private void DeviceInsertedEvent(object sender, EventArrivedEventArgs e)
        {
        }

        private void DeviceRemovedEvent(object sender, EventArrivedEventArgs e)
        {
        }

        /// <summary>
        /// Perform Scan devices
        /// </summary>
        /// <param name="connectionType"></param>
        private void scanDevices(MTConnectionType connectionType)
        {
            m_SCRA.requestDeviceList(connectionType);
        }
        #endregion Helper methods

        #region Dispose

        /// <summary>
        /// Releases all the resources use by the service.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // Closes both reader paths and stops the WMI watchers before the base class disposes.
            // base.Dispose runs in finally, so it happens even if closing a device throws.
            try
            {
                if (disposing)
                {
                    if (m_SCRA != null)
                    {
                        //disconnect from the device
                        m_SCRA.closeDevice();
                        m_SCRA = null;
                    }
                    mDevice?.getDeviceControl()?.close();
                    insertWatcher?.Dispose();
                    removeWatcher?.Dispose();

                    if (components != null)
                    {
                        components.Dispose();
                    }
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        #endregion Dispose

        /// <summary>
        /// Sets the name the service control manager uses for this service.
        /// </summary>
        private void InitializeComponent()
        {
            // 
            // TelsalioService
            // 
            this.ServiceName = "TelsalioSwipeService";
        }

        /// <summary>
        /// SDK callback for the IDevice path. Only Receipt events whose payload is longer than 450
        /// bytes are passed to OnARQCReceived; all other events are ignored.
        /// </summary>
        public void OnEvent(EventType eventType, IData data)
        {
            if (eventType == EventType.Receipt && data.ByteArray.Length > 450)
            {
                OnARQCReceived(this, data.ByteArray);
            }
        }

        /// <summary>
        /// Writes a fixed configuration block with id 1 through the device configuration interface.
        /// Returns the SDK result, where nonzero is treated as failure, or -1 when an exception was
        /// thrown. Failures are logged as warnings and do not stop the connection.
        /// </summary>
        public int setDeviceDrivenSignatureCaptureOID()
        {
            int ret = -1;

            try
            {
                CallbackHandler handler = new CallbackHandler();
                IDeviceConfiguration deviceConfiguration = this.mDevice.getDeviceConfiguration();
                byte[] array = new byte[]
                {
                    226,
                    9,
                    225,
                    7,
                    225,
                    5,
                    226,
                    3,
                    193,
                    1,
                    1
                };
                ret = deviceConfiguration.setConfigInfo(1, array, handler);

                if (ret != 0)
                {
                    this.logService.Warn("deviceConfiguration setting deviceDrivenSignatureCaptureOID failed with result " + ret.ToString());
                }
            }
            catch (Exception ex)
            {
                ret = -1;
                this.logService.Warn("deviceConfiguration setting deviceDrivenSignatureCaptureOID failed with exception " + ex.ToString());
            }

            return ret;
        }

        /// <summary>
        /// Configuration callback that reports success for any MAC request and ignores progress and
        /// result notifications.
        /// </summary>
        public class CallbackHandler : IConfigurationCallback
        {
            public CallbackHandler() { }

            public IResult OnCalculateMAC(byte macType, byte[] data)
            {
                return new Result(StatusCode.Success);
            }

            public void OnProgress(int progress)
            {
            }

            public void OnResult(StatusCode status, byte[] data)
            {
            }
        }

        #region Helpers
        /// <summary>
        /// Reads facility settings from the registry on every request. Facility ID and auth code
        /// are decrypted with the stored facility key only when both are present; otherwise the
        /// returned object has neither, and callers stop. The cash drawer ID is read and decrypted
        /// only when MultipleCreditCardReader is "true" in any letter case.
        /// </summary>
        private TokenizerService.CardSwipeReceivedObject GetFacilitySettings()
        {
            TokenizerService.CardSwipeReceivedObject _CardSwipe = new TokenizerService.CardSwipeReceivedObject();

            // Facility ID
            string strFacilityID = RegistryHelper.ReadRegKey(RegistryHelper.RegKey.FacilityID);
            string strFacilityAuthCode = RegistryHelper.ReadRegKey(RegistryHelper.RegKey.FacilityCode);
            string strFacilityKey = RegistryHelper.ReadRegKey(RegistryHelper.RegKey.FacilityKey);
            string strCashDrawerID = string.Empty;

            string strMultipleCreditCardReader = RegistryHelper.ReadRegKey(RegistryHelper.RegKey.MultipleCreditCardReader);
            // Null becomes empty and the value is lowercased, so "True" or "TRUE" also enable the
            // cash drawer lookup.
            strMultipleCreditCardReader = strMultipleCreditCardReader == null ? string.Empty : strMultipleCreditCardReader.ToLower();

            // If configured for, get the cash drawer's id and send it to the service
            if (strMultipleCreditCardReader == "true")
                strCashDrawerID = SharedLibrary.CommonFunctions.DecryptQueryString(RegistryHelper.ReadRegKey(RegistryHelper.RegKey.ClubCashDrawerID));

            if (!string.IsNullOrWhiteSpace(strFacilityAuthCode) && !string.IsNullOrWhiteSpace(strFacilityID))
            {
                // decrypt data
                strFacilityAuthCode = Encryption.Decrypt(strFacilityKey, strFacilityAuthCode);
                strFacilityID = Encryption.Decrypt(strFacilityKey, strFacilityID);

                _CardSwipe.FacilityAuthCode = strFacilityAuthCode;
                _CardSwipe.FacilityID = strFacilityID;
                _CardSwipe.CashDrawerID = strCashDrawerID;
            }

            return _CardSwipe;
        }

        /// <summary>
        /// Takes the binding settings from the named config endpoint and overrides the address with
        /// the URL from Get360TokenizerURL.
        /// </summary>
        public static TokenizerService.CCSwiperClient GetCCSwiperClient()
        {
            // The endpoint name is defined in the config file.
            return new TokenizerService.CCSwiperClient("BasicHttpBinding_ICCSwiper", Get360TokenizerURL());
        }

        /// <summary>
        /// Builds the endpoint URL from two registry values. Mode local, staging, staging1,
        /// staging2 or demo, in any case, selects the staging host; anything else keeps the default
        /// host. CCType export switches the Gateway service path to the Export one. Example: Mode
        /// "Demo" and CCType "Export" give the staging host followed by the Export path.
        /// </summary>
        public static string Get360TokenizerURL()
        {
            string _TokenizerURL = "https://tokenizer.paygateway.example/";
            string _TokenizerFilePath = "Gateway/CCSwiperWCFService/CCSwiper.svc";

            string _Mode = SharedLibrary.RegistryHelper.ReadRegKey(SharedLibrary.RegistryHelper.RegKey.Mode);
            string _CCType = SharedLibrary.RegistryHelper.ReadRegKey(SharedLibrary.RegistryHelper.RegKey.CCType);
            if (!string.IsNullOrWhiteSpace(_Mode))
                switch (_Mode.ToLower())
                {
                    case "local":
                        _TokenizerURL = "https://tokenizer-staging.paygateway.example/";
                        break;
                    case "staging":
                    case "staging1":
                    case "staging2":
                    case "demo":
                        _TokenizerURL = "https://tokenizer-staging.paygateway.example/";
                        break;
                    default:
                        break;
                }
            if (!string.IsNullOrWhiteSpace(_CCType) && _CCType.ToLower() == "export")
                _TokenizerFilePath = "Export/CCSwiperWCFService/CCSwiper.svc";

            return _TokenizerURL + _TokenizerFilePath;
        }
        #endregion
    }
}
