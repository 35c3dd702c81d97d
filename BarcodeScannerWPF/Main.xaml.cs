/*
 * Runs a scanner window that checks each keyboard-wedge barcode scan and each fingerprint match
 * against member data, shows the result and can open a door or a cash drawer. Each scan becomes a
 * Scan object that is validated on its own Task: first against local data through Job, then
 * through the WCF barcode service when not in debug and Job.CheckNet passes. Each Task is stored
 * in m_dict, keyed by its scan time under a lock on typeof(Main), and is disposed once it has
 * finished. Timers refresh member records and fingerprint templates and send files. Registry
 * watchers drive the sync and sign-in labels, pauses for fingerprint enrollment, and a signature
 * pad loop that publishes a Base64 JPEG back to the registry.
 */
using System;
using DPUruNet;
using Hardcodet.Wpf.TaskbarNotification;
using Microsoft.Win32;
using SharedLibrary;
using SharedLibrary.Log4Net;
using SharedLibrary.Types;
using SharedLibrary.Types.FingerPrint;
using SharedLibrary.USBDevices;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml.Serialization;
using BarcodeScannerWPF.Custom;
using SharedLibrary.BackEndService;
using System.Net;
using System.IO;
using System.Reflection;
using System.Diagnostics;
using System.Data;
using System.Configuration;
using Topaz;
using System.Security.Cryptography;
using System.Web;
using System.Windows.Markup;

namespace BarcodeScannerWPF
{
    public partial class Main
    {
        #region Member Variables
        /// <summary>
        /// Read once when the type is initialized, and set only when the registry value is exactly
        /// "1". When set, the constructor skips the update check and ValidateMember never calls the
        /// online service.
        /// </summary>
        public static bool _debug = RegistryHelper.ReadRegKey(RegistryHelper.RegKey.Debug) == "1";
        /// <summary>
        /// Member-refresh timer created by Scheduler_Start. Keeping it in a field holds the Timer
        /// alive so its callbacks keep firing, and lets MenuItemExit_Click dispose it.
        /// </summary>
        private Timer _Timer = null;
        /// <summary>
        /// File-send timer created by Scheduler_Start. It is held and disposed the same way as
        /// _Timer.
        /// </summary>
        private Timer _TimerSendFile = null;
        /// <summary>
        /// Created and started in InitializeComponent(bool). SetEvents and DisposeEvents subscribe
        /// and unsubscribe this same instance.
        /// </summary>
        protected KeyboardWedgeScanner keyboardWedgeScanner;
        public KeyboardWedgeScanner KeyboardWedgeScanner
        {
            get { return keyboardWedgeScanner; }
        }
        /// <summary>
        /// Fingerprint reader used for identification. It is disposed and replaced whenever
        /// response.reset is set or capture has stopped, and it can be null between those steps, so
        /// every use checks it first.
        /// </summary>
        private FPReader _fpReader = null;
        /// <summary>
        /// Passed by ref to RegistryHelper.RegistryWatcher. StartFingerPrintIdentification reads it
        /// after that call to decide whether to create the reader at all.
        /// </summary>
        private bool _fingerPrintRegistryWatcherStarted = false;
        /// <summary>
        /// Watcher flags passed by ref for the last offline sync, failed sync count and secret key
        /// registry values that Window_Loaded watches.
        /// </summary>
        private bool _lastOfflineSyncRegWatchStarted = false;
        private bool _failedAttendanceSyncRegWatchStarted = false;
        private bool _signedInRegWatchStarted = false;
        /// <summary>
        /// Passed by ref to the signature pad control watcher that Window_Loaded starts.
        /// </summary>
        private bool _sigpadSigning = false;
        private DateTime _sigpadSigningTimer = DateTime.Now;
        private string _sigpadSigningData = string.Empty;
        private ILogService logService = new FileLogService(typeof(Main));

        // Dictionary of Async Tasks
        Dictionary<DateTime, Task> m_dict = new Dictionary<DateTime, Task>();

        // Access Granted String
        private readonly string _strAccessGranted = "Access Granted";
        
        /// <summary>
        /// Raised several times per scan from background tasks. Main_ScanEvent, its only handler,
        /// moves the work onto the dispatcher thread.
        /// </summary>
        private event InternalScanHandler ScanEvent;
        /// <summary>
        /// Window_Closing cancels the close and minimizes unless this is true. Only
        /// MenuItemExit_Click sets it.
        /// </summary>
        private bool m_bAllowClosing = false;

        private delegate void InternalScanHandler(object sender, GenericEventArgs<Scan> s);
        #endregion

        #region Constructor
        /// <summary>
        /// Order matters here: the XAML controls are built first, then the scanner and ScanEvent
        /// are wired. Only a signed-in instance checks for updates and starts the timers. Otherwise
        /// the login window is opened and this process shuts down. Any exception is shown in a
        /// message box rather than ending startup.
        /// </summary>
        public Main()
        {
            try
            {
                InitializeComponent();
                // The overload passes this window to the KeyboardWedgeScanner, so it runs after
                // the XAML controls exist.
                InitializeComponent(true);
                if (CommonFunctions.IsSignedIn())
                {
                    // The update check can start a newer executable. Debug runs never do this.
                    if (!_debug) Check_Updates(); //this version of the main will run in release only

                    Scheduler_Start(); //starts the member refresh and file send timers
                }
                else
                {
                    // If not Signed In Yet open the Login Popup
                    MenuItemSettings_Click(null, null);
                    // A process that is not signed in does not keep running. The login is handled
                    // by whatever MenuItemSettings_Click launched.
                    Application.Current.Shutdown();
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.ToString());
            }
        }

        /// <summary>
        /// Reads Version.txt from a remote folder built from Job.checknet and a registry folder
        /// name, then reports this machine's settings to the server. If the online version is
        /// newer, it downloads the executable into the AppData folder (unless it is already there)
        /// and starts it. The settings report has its own try, so its failure does not stop the
        /// update. Any other failure is swallowed so that the application keeps running.
        /// </summary>
        private void Check_Updates()
        {
            try
            {
                // The remote base is Job.checknet with the registry folder name appended directly.
                // Version.txt and the executable are both fetched under it.
                string check_net_location = string.Format("{0}{1}", Job.checknet, RegistryHelper.ReadRegKey(RegistryHelper.RegKey.IGo360Folder));
                string onlineVersionLocation = check_net_location + "/Version.txt";

                Uri url = new Uri(onlineVersionLocation);
                WebRequest req = WebRequest.Create(url);
                WebResponse response = req.GetResponse();
                Stream stream = response.GetResponseStream();
                StreamReader sr = new StreamReader(stream);
                // The whole response body is kept untrimmed. It is parsed as a version below and
                // also used as part of the executable's file name.
                string strNewVerion = sr.ReadToEnd();
                sr.Close();
                response.Close();
                response = null;
                req = null;


                Version v = Assembly.GetExecutingAssembly().GetName().Version;
                // Only the first three parts are compared and logged; Revision is left out, as in
                // Window_Loaded.
                string strCurrentVersion = String.Format("{0}.{1}.{2}", v.Major,v.Minor, v.Build);

                logService.Error(String.Format("[Method : Check_Updates]         [Current Version: {0}]", strCurrentVersion));

                try
                {
                    // -------------------------------------------------------------------
                    //  Register or Update the Club Utility (MachineID, ComPort, etc.)
                    // -------------------------------------------------------------------
                    Guid MachineID;
                    // The machine ID is reused from the registry when it parses as a GUID;
                    // otherwise a new one is generated. It is written back every time, so a first
                    // run or a corrupt value leaves a stable ID for later runs.
                    if (!Guid.TryParse(RegistryHelper.ReadRegKey(RegistryHelper.RegKey.ID), out MachineID))
                    {
                        MachineID = Guid.NewGuid();
                    }
                    RegistryHelper.WriteRegKey(RegistryHelper.RegKey.ID, MachineID.ToString());

                    // The OR adds TLS 1.2 to the protocols already allowed without removing any.
                    ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;

                    var httpBarcodeClient = SharedLibrary.CommonFunctionsWCF.GetBarcodeScannerEndPoint();

                    //register the scanner
                    UtilitySettingRequest utilitySettingRequest = new UtilitySettingRequest();
                    utilitySettingRequest.ID = MachineID;
                    // ClubCashDrawerID and SecretKey are stored encrypted in the registry and
                    // decrypted before sending. The other settings go as raw registry strings.
                    utilitySettingRequest.ClubCashDrawerID = SharedLibrary.CommonFunctions.DecryptQueryString(RegistryHelper.ReadRegKey(RegistryHelper.RegKey.ClubCashDrawerID));
                    utilitySettingRequest.ClubName = RegistryHelper.ReadRegKey(RegistryHelper.RegKey.ClubName);
                    utilitySettingRequest.ClubNumber = RegistryHelper.ReadRegKey(RegistryHelper.RegKey.ClubNum);
                    utilitySettingRequest.SecretKey = SharedLibrary.CommonFunctions.DecryptQueryString(RegistryHelper.ReadRegKey(RegistryHelper.RegKey.SecretKey));
                    utilitySettingRequest.DoorAccessEnabled = RegistryHelper.ReadRegKey(RegistryHelper.RegKey.DoorAccessEnabled);
                    utilitySettingRequest.DoorAccessComPort = RegistryHelper.ReadRegKey(RegistryHelper.RegKey.DoorAccessComPort);
                    utilitySettingRequest.DoorAccessOpenSeconds = RegistryHelper.ReadRegKey(RegistryHelper.RegKey.DoorAccessOpenSeconds);
                    utilitySettingRequest.BarcodeScanner = RegistryHelper.ReadRegKey(RegistryHelper.RegKey.BarcodeScanner);
                    utilitySettingRequest.CashDrawer = RegistryHelper.ReadRegKey(RegistryHelper.RegKey.CashDrawer);
                    utilitySettingRequest.CreditCardSwiper = RegistryHelper.ReadRegKey(RegistryHelper.RegKey.CreditCardSwiper);
                    utilitySettingRequest.FacilityCode = RegistryHelper.ReadRegKey(RegistryHelper.RegKey.FacilityCode);
                    utilitySettingRequest.FacilityID = RegistryHelper.ReadRegKey(RegistryHelper.RegKey.FacilityID);
                    utilitySettingRequest.FacilityKey = RegistryHelper.ReadRegKey(RegistryHelper.RegKey.FacilityKey);
                    utilitySettingRequest.IP = RegistryHelper.ReadRegKey(RegistryHelper.RegKey.IP);
                    utilitySettingRequest.Port = RegistryHelper.ReadRegKey(RegistryHelper.RegKey.Port);
                    utilitySettingRequest.VendorID = RegistryHelper.ReadRegKey(RegistryHelper.RegKey.VendorID);
                    utilitySettingRequest.ProductID = RegistryHelper.ReadRegKey(RegistryHelper.RegKey.ProductID);
                    utilitySettingRequest.Version = RegistryHelper.ReadRegKey(RegistryHelper.RegKey.Version);
                    utilitySettingRequest.CashDrawerName = RegistryHelper.ReadRegKey(RegistryHelper.RegKey.CashDrawerName);
                    utilitySettingRequest.ReceiptPrinter = RegistryHelper.ReadRegKey(RegistryHelper.RegKey.ReceiptPrinter);
                    utilitySettingRequest.ReceiptCopies = RegistryHelper.ReadRegKey(RegistryHelper.RegKey.ReceiptCopies);
                    utilitySettingRequest.ReceiptFooter = RegistryHelper.ReadRegKey(RegistryHelper.RegKey.ReceiptFooter);
                    utilitySettingRequest.SecretKey = SharedLibrary.CommonFunctions.DecryptQueryString(RegistryHelper.ReadRegKey(RegistryHelper.RegKey.SecretKey));

                    //update club utility data on server
                    httpBarcodeClient.UpdateClub360UtilitySettings(utilitySettingRequest);
                }
                catch (Exception exc)
                {
                    // A failed settings report is only logged. The version comparison below still
                    // runs.
                    logService.Error(String.Format("[Method : Check_Updates]         [Exception {0}]         [ StackTrace {1}]", exc.Message, exc.StackTrace));
                }



                // For example, "2.5.10" gives 2, 5 and 10. A string that does not split into
                // exactly three parts leaves all three at 0, and an unparsable part becomes 0, so
                // neither can trigger an update.
                string[] numbers = strNewVerion.Split('.');
                int major = 0, minor = 0, build = 0;
                if (numbers.Length == 3)
                {
                    int.TryParse(numbers[0], out major);
                    int.TryParse(numbers[1], out minor);
                    int.TryParse(numbers[2], out build);
                }

                // Auto-update do 3-part compare, not just direct compare, otherwise we get downgrades.
                if (major > v.Major || (major == v.Major && minor > v.Minor) || (major == v.Major && minor == v.Minor && build > v.Build))
                {
                    // The executable name is a fixed prefix plus the online version string plus
                    // ".exe".
                    onlineVersionLocation = check_net_location + "/iGo360Utility" + strNewVerion + ".exe";
                    url = new Uri(onlineVersionLocation);

                    //Download the file
                    WebClient Client = new WebClient();

                    // Makes sure the AppData subfolder named by the registry folder key exists
                    // before DownloadFile writes into it.
                    if (!System.IO.Directory.Exists(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\" + RegistryHelper.ReadRegKey(RegistryHelper.RegKey.IGo360Folder)))
                    {
                        System.IO.Directory.CreateDirectory(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\" + RegistryHelper.ReadRegKey(RegistryHelper.RegKey.IGo360Folder));
                    }

                    // The download is skipped when that version's file is already present from an
                    // earlier run, so later starts reuse it.
                    if (!System.IO.File.Exists(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\" + RegistryHelper.ReadRegKey(RegistryHelper.RegKey.IGo360Folder) + "\\iGo360Utility" + strNewVerion + ".exe"))
                    {
                        Client.DownloadFile(url, System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\" + RegistryHelper.ReadRegKey(RegistryHelper.RegKey.IGo360Folder) + "\\iGo360Utility" + strNewVerion + ".exe");
                    }

                    //Run the newest version
                    System.Diagnostics.ProcessStartInfo Proc = new System.Diagnostics.ProcessStartInfo(Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\" + RegistryHelper.ReadRegKey(RegistryHelper.RegKey.IGo360Folder) + "\\iGo360Utility" + strNewVerion + ".exe");
                    // Starts the downloaded version. Nothing here closes the current process, so
                    // both run until one of them exits.
                    System.Diagnostics.Process.Start(Proc);
                }
            }
            catch {
                //Swallow Update if cannot check and continue running the application
            }
        }

        /// <summary>
        /// Starts the member record refresh timer and the file send timer.
        /// </summary>
        private void Scheduler_Start()
        {
            // The two timers are created in separate try blocks, so a bad setting for one still
            // lets the other start.
            try
            {
                // The first tick comes 5 seconds after start, then every SetMinuteMemberRecord
                // minutes; for example "60" means hourly. A missing or non-numeric setting throws,
                // is logged, and leaves _Timer null.
                TimerCallback TimerCB = new TimerCallback(EveryOneHoursJob);

                _Timer = new Timer(TimerCB,
                        null,
                        TimeSpan.FromSeconds(5),
                        TimeSpan.FromMinutes(double.Parse(ConfigurationManager.AppSettings["SetMinuteMemberRecord"].ToString()))
                        );
            }
            catch (Exception exc) {
                logService.Error(String.Format("[Method : Scheduler_Start]         [TimerCallBack : EveryOneHoursJob]         [Exception {0}]         [ StackTrace {1}]", exc.Message, exc.StackTrace));
            }

            try
            {
                // Job.SendFileToByte first runs 30 seconds after start, then every
                // SetMinuteSendFile minutes.
                TimerCallback TimerCB = new TimerCallback(Job.SendFileToByte);
                _TimerSendFile = new Timer(TimerCB,
                        null,
                        TimeSpan.FromSeconds(30),
                        TimeSpan.FromMinutes(double.Parse(ConfigurationManager.AppSettings["SetMinuteSendFile"].ToString())));
            }
            catch (Exception exc)
            {
                logService.Error(String.Format("[Method : Scheduler_Start]         [TimerCallBack : SendFileToByte]         [Exception {0}]         [ StackTrace {1}]", exc.Message, exc.StackTrace));
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread from the timer, and also directly from
        /// FingerPrintEnrollmentUpdated. After Job.EveryOneHoursJob returns, and only when the
        /// FingerPrint key is "1" and the reader key is not "0", fingerprint templates are loaded
        /// into a dictionary keyed 0..n-1 in load order. The source is the server response, or the
        /// local CSV when the response has no customers. OnCaptureComplete maps a match back
        /// through these keys.
        /// </summary>
        private void EveryOneHoursJob(object state)
        {
            CustomerDetailResponse customerDetailRespond = Job.EveryOneHoursJob(state);
            if (RegistryHelper.ReadRegKey(RegistryHelper.RegKey.FingerPrint) == "1" && RegistryHelper.ReadRegKey(RegistryHelper.RegKey.FingerPrintReader) != "0")
            {
                Dictionary<int, DPUruNet.Fmd> fmds = new Dictionary<int, Fmd>();

                // The server list is used only when it is non-null and non-empty. Otherwise
                // templates come from the local import file.
                if (customerDetailRespond.Customers != null && customerDetailRespond.Customers.Length > 0)
                {
                    //load finger prints from respond
                    foreach (CustomerDetail customerDetail in customerDetailRespond.Customers)
                        if (!String.IsNullOrEmpty(customerDetail.Fmd))
                        {
                            // A blank decrypted value is skipped without adding an entry, so the
                            // keys stay contiguous.
                            var fmdString = SharedLibrary.CommonFunctions.DecryptQueryString(customerDetail.Fmd, true);
                            if (!String.IsNullOrEmpty(fmdString))
                                fmds.Add(fmds.Count, DPUruNet.Fmd.DeserializeXml(fmdString));
                        }
                }
                else
                {
                    //load finger prints from file
                    var PathToDataFiles = Job.PathToDataFiles();
                    // The path is a plain concatenation of the data folder, ImportFile_Directory
                    // and FileName, so the config values must carry their own separators.
                    var ImportFile_Directory = PathToDataFiles + ConfigurationManager.AppSettings["ImportFile_Directory"].ToString();
                    var FileName = ConfigurationManager.AppSettings["FileName"].ToString();
                    var table = Job.GetDataTableFromCsv(ImportFile_Directory + FileName, null);

                    if (table != null)
                    {
                        foreach (DataRow row in table.Rows)
                        {
                            if (row["Fmd"] != null && !String.IsNullOrEmpty(row["Fmd"].ToString()))
                            {
                                try
                                {
                                    // The row is decrypted in place, deserialized, then
                                    // re-encrypted. A row that fails decryption or deserialization
                                    // is skipped by the empty catch before Add runs, so it adds
                                    // nothing and the keys stay contiguous.
                                    row["Fmd"] = SharedLibrary.CommonFunctions.DecryptQueryString(row["Fmd"].ToString(), true);
                                    fmds.Add(fmds.Count, DPUruNet.Fmd.DeserializeXml(row["Fmd"].ToString()));
                                    row["Fmd"] = SharedLibrary.CommonFunctions.EncryptQueryString(row["Fmd"].ToString());
                                }
                                catch { }
                            }
                        }
                    }
                }

                // The reader is only touched when at least one template loaded. Setting reset on
                // the current reader makes StartFingerPrintIdentification dispose it and recreate
                // it with the new templates.
                if (fmds != null && fmds.Count > 0)
                {
                    if(_fpReader != null)
                        _fpReader.response.reset = true;
                    StartFingerPrintIdentification(fmds);
                }
            }
        }

        /// <summary>
        /// Creates the wedge scanner over this window, subscribes OnInternalScan and the exception
        /// handler, starts the scanner, and hooks Main_ScanEvent to ScanEvent. The constructor
        /// calls it once.
        /// </summary>
        public void InitializeComponent(bool val)
        {
            keyboardWedgeScanner = new KeyboardWedgeScanner(this);

            keyboardWedgeScanner.OnScan += OnInternalScan;
            keyboardWedgeScanner.Exception += new KeyboardWedgeScanner.KeyboardWedgeScannerExceptionHandler(KeyboardWedgeScannerExceptionHandler);

            keyboardWedgeScanner.Start();

            ScanEvent += new InternalScanHandler(Main_ScanEvent);
        }

        /// <summary>
        /// Re-subscribes and restarts the existing scanner, in pair with DisposeEvents. Calling it
        /// twice without DisposeEvents in between subscribes OnInternalScan twice, so every scan
        /// would be processed twice.
        /// </summary>
        public void SetEvents()
        {
            keyboardWedgeScanner.OnScan += OnInternalScan;
            keyboardWedgeScanner.Exception += new KeyboardWedgeScanner.KeyboardWedgeScannerExceptionHandler(KeyboardWedgeScannerExceptionHandler);
            keyboardWedgeScanner.Start();
        }

        public void DisposeEvents()
        {
            // Removing a newly created delegate works because delegate removal matches on target
            // and method, not on instance.
            keyboardWedgeScanner.OnScan -= OnInternalScan;
            keyboardWedgeScanner.Exception -= new KeyboardWedgeScanner.KeyboardWedgeScannerExceptionHandler(KeyboardWedgeScannerExceptionHandler);
            keyboardWedgeScanner.Stop();
        }

        /// <summary>
        /// Each scan runs on its own Task. The Task sends a reset event to the UI, fills the Scan
        /// through ValidateMember, and sends a second event. For a door scanner, a grant with
        /// DoorAccessEnabled parsing as true opens the door. Finally it calls SendFileToByte and
        /// sends the event flagged FinalUIUpdate. The return value of ValidateMember is ignored
        /// because the barcode paths write their result into s.
        /// </summary>
        private void OnInternalScan(object sender, ScanEventArgs scanEventArgs)
        {
            // The scan is validated on a separate task so the UI does not block.
            DateTime dtScanTime = DateTime.Now;
            Task runScan = new Task(() =>
            {
                Scan s = new Scan();

                s.ScanTime = dtScanTime;
                s.Barcode = scanEventArgs.ScannedDigits;
                s.Reason = string.Empty;
                s.Result = string.Empty;
                s.FinalUIUpdate = false;
                s.CustomerName = string.Empty;

                // Update UI so it clears and resets.
                if (ScanEvent != null)
                {
                    // First event: Barcode holds the scanned digits while Result, Reason and
                    // CustomerName are empty. The UI therefore shows the digits with a blank red
                    // result, and UpdateUI does not restore a minimized window for it.
                    ScanEvent(null, new GenericEventArgs<Scan>(s));
                }

                ValidateMember(s, scanEventArgs.ScannedDigits);

                // Update UI so it doesn't have the previous record.
                s.FinalUIUpdate = false;
                if (ScanEvent != null)
                {
                    ScanEvent(null, new GenericEventArgs<Scan>(s));
                }

                // A denied door scan returns here before the final event, so its task is never
                // removed by the FinalUIUpdate check. It is only removed by a later
                // CleanupTaskDictionary sweep.
                if (scanEventArgs.ScannerUsed == KeyboardWedgeScanner.DoorScanner)
                {
                    // Access Denied, Exit
                    if (!s.Result.Equals(_strAccessGranted, StringComparison.InvariantCultureIgnoreCase))
                        return;

                    // Only text that bool.TryParse accepts, such as "True" or "true", opens the
                    // door. A value like "1" fails to parse and leaves the door shut.
                    var opendoor = RegistryHelper.ReadRegKey(RegistryHelper.RegKey.DoorAccessEnabled);
                    bool blnOpendoor = false;
                    if (!bool.TryParse(opendoor, out blnOpendoor))
                        blnOpendoor = false;

                    if (blnOpendoor)
                        Job.OpenAndCloseDoor();
                }

                //
                // Done, Final update UI.
                //
                s.FinalUIUpdate = true;
                // Runs on this task's thread before the final event, so the final display waits
                // for the file send to return.
                Job.SendFileToByte(null);

                if (ScanEvent != null)
                {
                    ScanEvent(null, new GenericEventArgs<Scan>(s));
                }
            });
            // The task is registered under the same lock that Main_ScanEvent and
            // CleanupTaskDictionary use, and before Start, so it is already in m_dict when its
            // events are handled.
            lock (typeof(Main))
                m_dict[dtScanTime] = runScan;
            runScan.Start();
        }

        /// <summary>
        /// ValidateMember function for client scanner.
        ///     We should not validate the access by WCF if we don't need to, when we validate by using WCF call at end user's
        ///     computer, sometimes the barcode scanners fails, the device drivers will hang up, so if we cannot manage the 
        ///     exceptions, we should only use the local copy of member data instead
        ///     Also, we should need to control the data refreshing timeframe, if we refresh too frequently, the local data
        ///     may not have saved to csv file yet.
        /// </summary>

        private Customer ValidateMember(Scan s, String scannedData)
        {//Using local barcode list first, then using live member record

            DateTime start = DateTime.UtcNow;
            bool Validated = false;

            try
            {

                // IsFmd is false for every keyboard scan, because only OnCaptureComplete sets it.
                if (!s.IsFmd) //barcode scans are checked against the local barcode list
                {
                    if (validateBarcodefromLocal(s,true))
                        Validated = true;
                }
                else
                {
                    // Called with a null barcode and the two encrypted template strings. The
                    // trailing true matches the isFirstCheck flag of the barcode path.
                    Customer cr = Job.ValidateMemberLocal(null, s.RegistrationFmd, s.VerificationFmd, true);
                    if (cr.Result == _strAccessGranted)
                    {
                        Validated = true;
                        // Returning here skips the online check. OnCaptureComplete copies this
                        // Customer into s.
                        return cr;
                    }
                }

            }
            catch (Exception valError) {

                // A local failure is logged with the elapsed time. Validated stays false, so the
                // online check can still run.
                TimeSpan ts = DateTime.UtcNow.Subtract(start);
                Validated = false;
                logService.Error(String.Format("[Method : ValidateMember From Local Failed, now trying WCF]         [Exception {0}]         [ StackTrace {1}]         [Call time (s):{2}]", valError.Message, valError.StackTrace, ts.TotalSeconds.ToString())); 
            }

            // All three conditions must hold. In debug or offline, the local denial already
            // written into s stands.
            if (!_debug &&!Validated && Job.CheckNet())
            {//this should only run if barcode doesn't Validate locally
                try
                {
                    // The using block disposes the client after the finally below has aborted it,
                    // unless it was already closed.
                    using (var httpBarcodeClient = SharedLibrary.CommonFunctionsWCF.GetBarcodeScannerEndPoint())
                    {
                        if (!s.IsFmd)//if not a fingerprint scan check barcode online too
                        {
                            try
                            {
                                try
                                {
                                    CustomerBarcodeValidationRequest request = new CustomerBarcodeValidationRequest();
                                    var strClubCashDrawerID = SharedLibrary.CommonFunctions.DecryptQueryString(RegistryHelper.ReadRegKey(RegistryHelper.RegKey.ClubCashDrawerID));
                                    int iclubCashDrawerID = 0;
                                    // A missing or unparsable drawer ID leaves 0. The UPC item
                                    // lookup is then skipped and the scan goes straight to member
                                    // barcode validation.
                                    int.TryParse(strClubCashDrawerID, out iclubCashDrawerID);

                                    ItemsRequest itemsRequest = new ItemsRequest();
                                    itemsRequest.ClubCashDrawerID = iclubCashDrawerID;

                                    if (itemsRequest.ClubCashDrawerID > 0) // do upc code check
                                    {
                                        itemsRequest.UPCCode = scannedData;
                                        itemsRequest.ClubNumber = RegistryHelper.ReadRegKey(RegistryHelper.RegKey.ClubNum);
                                        itemsRequest.SecretKey = SharedLibrary.CommonFunctions.DecryptQueryString(RegistryHelper.ReadRegKey(RegistryHelper.RegKey.SecretKey));

                                        var itemsResponse = httpBarcodeClient.GetItemDetailsByUPCCode(itemsRequest);
                                        // When Items is empty, nothing is written to s, so s keeps
                                        // the local denial that validateBarcodefromLocal wrote
                                        // earlier.
                                        if (itemsResponse.Items.Length > 0)
                                        {
                                            // This exact reason text means the code is not a known
                                            // item, so the same digits are retried as a member
                                            // barcode, reusing the already decrypted secret key.
                                            if (itemsResponse.Items[0].Reason == "Invalid Barcode.")
                                            {
                                                request.Barcode = scannedData;
                                                request.ClubNumber = RegistryHelper.ReadRegKey(RegistryHelper.RegKey.ClubNum);
                                                request.SecretKey = itemsRequest.SecretKey;

                                                var respond = httpBarcodeClient.ValidateCustomerByBarcode(request);
                                                TimeSpan ts = DateTime.UtcNow.Subtract(start);
                                                // s.Barcode is overwritten with the server's value,
                                                // so the UI shows what the server returned rather
                                                // than the raw digits.
                                                s.Barcode = respond.Result.Barcode;
                                                s.Reason = respond.Result.Reason;
                                                s.Result = respond.Result.Result;
                                                s.CustomerName = respond.Result.CustomerName;

                                                logService.Info(String.Format("[Method : ValidateMember from OnInternalScan]         [Scanned Digits: {0}]         [Barcode: {1}]         [Reason: {2}]         [Call time (s):{3}]", request.Barcode, respond.Result.Barcode, respond.Result.Reason, ts.TotalSeconds.ToString()));
                                            }
                                            else
                                            {
                                                // A known item's fields are shown as the scan
                                                // result.
                                                TimeSpan ts = DateTime.UtcNow.Subtract(start);
                                                s.Barcode = itemsResponse.Items[0].Barcode;
                                                s.Reason = itemsResponse.Items[0].Reason;
                                                s.Result = itemsResponse.Items[0].Result;
                                                s.CustomerName = itemsResponse.Items[0].CustomerName;
                                                logService.Info(String.Format("[Method : ValidateMember from OnInternalScan]         [Scanned Digits: {0}]         [Barcode: {1}]         [Result: {2}]         [Reason: {3}]         [Call time (s):{4}]", itemsResponse.Items[0].Barcode, itemsResponse.Items[0].Barcode, itemsResponse.Items[0].Result, itemsResponse.Items[0].Reason, ts.TotalSeconds.ToString()));
                                            }
                                        }
                                    }
                                    else
                                    {
                                        request.Barcode = scannedData;
                                        request.ClubNumber = RegistryHelper.ReadRegKey(RegistryHelper.RegKey.ClubNum);
                                        request.SecretKey = SharedLibrary.CommonFunctions.DecryptQueryString(RegistryHelper.ReadRegKey(RegistryHelper.RegKey.SecretKey));

                                        var respond = httpBarcodeClient.ValidateCustomerByBarcode(request);
                                        TimeSpan ts = DateTime.UtcNow.Subtract(start);
                                        s.Barcode = respond.Result.Barcode;
                                        s.Reason = respond.Result.Reason;
                                        s.Result = respond.Result.Result;
                                        s.CustomerName = respond.Result.CustomerName;

                                        logService.Info(String.Format("[Method : ValidateMember from OnInternalScan]         [Scanned Digits: {0}]         [Barcode: {1}]         [Reason: {2}]         [Call time (s):{3}]", request.Barcode, respond.Result.Barcode, respond.Result.Reason, ts.TotalSeconds.ToString()));
                                    }

                                }
                                catch (Exception ex)
                                {
                                    TimeSpan ts = DateTime.UtcNow.Subtract(start);
                                    // Local validation runs again with isFirstCheck left at false
                                    // and overwrites s with its result, which replaces any partial
                                    // online values.
                                    validateBarcodefromLocal(s); // if there is a network error or something we try again the local validation

                                    logService.Error(String.Format("[Method : ValidateMember for OnInternalScan]         [Exception {0}]         [ StackTrace {1}]         [Call time (s):{2}]", ex.Message, ex.StackTrace, ts.TotalSeconds.ToString()));
                                }
                            }
                            finally
                            {
                                // Abort tears down the channel without a graceful close whenever
                                // it is not already closed. The second Abort in the catch is a
                                // retry when the first throws.
                                if (httpBarcodeClient.State != CommunicationState.Closed)
                                {
                                    try
                                    {
                                        httpBarcodeClient.Abort();
                                    }
                                    catch
                                    {
                                        httpBarcodeClient.Abort();
                                    }
                                }
                            }
                        }
                        else
                        {
                            try
                            {
                                CustomerFmdValidationRequest request = new CustomerFmdValidationRequest();
                                request.ClubNumber = RegistryHelper.ReadRegKey(RegistryHelper.RegKey.ClubNum);
                                request.SecretKey = SharedLibrary.CommonFunctions.DecryptQueryString(RegistryHelper.ReadRegKey(RegistryHelper.RegKey.SecretKey));
                                request.RegistrationFmd = s.RegistrationFmd;
                                request.VerificationFmd = s.VerificationFmd;

                                var respond = httpBarcodeClient.ValidateCustomerByFmd(request);
                                TimeSpan ts = DateTime.UtcNow.Subtract(start);
                                // The fixed label "FingerPrint" takes the place of a barcode in
                                // the display for fingerprint results.
                                s.Barcode = "FingerPrint";
                                s.Reason = respond.Result.Reason;
                                s.Result = respond.Result.Result;
                                s.CustomerName = respond.Result.CustomerName;
                                logService.Info(String.Format("[Method : ValidateMember from OnInternalScan]         [Reason: {0}]         [Call time (s):{1}]", respond.Result.Reason, ts.TotalSeconds.ToString()));
                            }
                            catch (Exception ex)
                            {
                                TimeSpan ts = DateTime.UtcNow.Subtract(start);
                                logService.Error(String.Format("[Method : ValidateMember for Fmd]         [Exception {0}]         [ StackTrace {1}]         [Call time (s):{2}]", ex.Message, ex.StackTrace, ts.TotalSeconds.ToString()));
                                // After an online fingerprint failure, the local Customer is
                                // returned and OnCaptureComplete copies it into s.
                                return (Job.ValidateMemberLocal(null, s.RegistrationFmd, s.VerificationFmd)); // we return here because if there was an issue, the only way to be sure the input data is correct is to also process it locally
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Catches failures outside the inner handlers, such as creating the client.
                    // Barcodes are revalidated locally into s, while fingerprints return the local
                    // Customer.
                    TimeSpan ts = DateTime.UtcNow.Subtract(start);

                    if (!s.IsFmd)
                    {
                        validateBarcodefromLocal(s);
                        logService.Error(String.Format("[Method : ValidateMember for OnInternalScan]         [Exception {0}]         [ StackTrace {1}]         [Call time (s):{2}]", ex.Message, ex.StackTrace, ts.TotalSeconds.ToString()));
                    }
                    else
                    {
                        logService.Error(String.Format("[Method : ValidateMember for Fmd]         [Exception {0}]         [ StackTrace {1}]         [Call time (s):{2}]", ex.Message, ex.StackTrace, ts.TotalSeconds.ToString()));
                        return (Job.ValidateMemberLocal(null, s.RegistrationFmd, s.VerificationFmd));
                    }
                }
            }
            // Reached by every barcode path and by a successful online fingerprint check. The
            // result is already in s, and the caller treats null as "use s".
            return null;
        }


        /// <summary>
        /// Copies Reason, Result and CustomerName from the local check every time, but replaces
        /// Barcode only on a grant, so a denial still shows the scanned digits. It returns true
        /// only for an exact case-sensitive "Access Granted".
        /// </summary>
        private bool validateBarcodefromLocal(Scan s, bool isFirstCheck=false)
        {
            Customer cr = Job.ValidateMemberLocal(s.Barcode, null, null, isFirstCheck);
            logService.Info(String.Format("[Method : OnInternalScan]         [Scanned Digits: {0}]         [Barcode: {1}]         [Result: {2}]         [Reason: {3}]", s.Barcode, cr.Barcode, cr.Result, cr.Reason));

            s.Reason = cr.Reason;
            s.Result = cr.Result;
            s.CustomerName = cr.CustomerName;
            if (cr.Result == _strAccessGranted)
            {
                s.Barcode = cr.Barcode;
                return true;
            }
            return false;
        }

        /// <summary>
        /// ScanEvent is raised from task threads, so the handler posts itself to the dispatcher
        /// with BeginInvoke and returns without making the task wait. The rest always runs on the
        /// UI thread.
        /// </summary>
        private void Main_ScanEvent(object sender, GenericEventArgs<Scan> s)
        {
            if (this.Dispatcher.Thread != Thread.CurrentThread)
            {
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new EventHandler<GenericEventArgs<Scan>>(Main_ScanEvent), sender, s);
                return;
            }

            // Update the UI
            UpdateUI(s.Data.Barcode, s.Data.Result, s.Data.Reason,s.Data.CustomerName);
            
            // Remove the finished task of this scan
            lock (typeof(Main))
            {
                // Only the final event removes its own task, and only if the task has already
                // finished. It may still be running when the event is handled, in which case the
                // sweep below or a later one removes it.
                if (s.Data.FinalUIUpdate && m_dict.ContainsKey(s.Data.ScanTime))
                {
                    var scanTask = m_dict[s.Data.ScanTime];
                    if (scanTask.Status == TaskStatus.RanToCompletion || 
                        scanTask.Status == TaskStatus.Faulted || 
                        scanTask.Status == TaskStatus.Canceled)
                    {
                        m_dict.Remove(s.Data.ScanTime);
                        scanTask.Dispose();
                    }
                }
            }
            // Sweeps every finished task on each event, which also covers tasks that never send a
            // final event, such as denied door scans and all fingerprint scans.
            CleanupTaskDictionary();
        }

        private void CleanupTaskDictionary()
        {
            // A quick exit read outside the lock. The real work is done under the lock.
            if (m_dict.Count <= 0)
                return;

            lock (typeof(Main))
            {
                // Keys are collected first and removed afterwards, because changing a Dictionary
                // while enumerating it throws.
                List<DateTime> lstRemove = new List<DateTime>();

                foreach(DateTime dtKey in m_dict.Keys)
                {
                    Task task2Cleanup = m_dict[dtKey];
                    if (task2Cleanup.Status == TaskStatus.RanToCompletion ||
                        task2Cleanup.Status == TaskStatus.Faulted ||
                        task2Cleanup.Status == TaskStatus.Canceled)
                    {
                        lstRemove.Add(dtKey);
                    }
                }

                foreach (DateTime key in lstRemove)
                {
                    Task task = m_dict[key];
                    m_dict.Remove(key);
                    task.Dispose();
                }
            }
        }

        /// <summary>
        /// The color is green only when the trimmed Result equals "Access Granted" exactly; an
        /// empty result is red. Label updates are posted to the dispatcher. WindowState is read
        /// directly, which relies on Main_ScanEvent calling this on the UI thread.
        /// </summary>
        private void UpdateUI(string strBarcode, string strResult, string strReason, string CustomerName)
        {
            SolidColorBrush color = Brushes.Green;
            if (strResult.Trim() != _strAccessGranted)
                color = Brushes.Red;

            this.Dispatcher.BeginInvoke(new Action(() => {
                lblBarcodeValue.Content = strBarcode;
                lblAccessValue.Foreground = color;
                lblAccessValue.Content = strResult;
                lblReasonValue.Text = strReason;
                lblMemberNameValue.Content = CustomerName;
            }));

            // show window if we have denied/invalid barcode/member
            if (!string.IsNullOrWhiteSpace(strResult) && strResult.Trim() != _strAccessGranted && this.WindowState == WindowState.Minimized)
            {
                // A non-empty denial restores a minimized window. Setting Topmost to true and then
                // false brings it to the front without leaving it pinned above other windows.
                this.WindowState = WindowState.Normal;
                this.Topmost = true;
                this.Topmost = false;
            }
        }

        private void KeyboardWedgeScannerExceptionHandler(object sender, Exception e)
        {
            // Scanner errors are wrapped in an ApplicationException and thrown back into the
            // scanner code that raised them, on whatever thread that is.
            throw new ApplicationException("Exception from KeyboardWedgeScanner", e);
        }

        /// <summary>
        /// Holds a Custom Scan Object for internal use.  The UI will be updated based on the object properties
        /// </summary>
        private class Scan
        {
            /// <summary>
            /// Key into m_dict for this scan's task.
            /// </summary>
            public DateTime ScanTime = DateTime.MinValue;
            /// <summary>
            /// Set to true only on the last event of a barcode scan. Main_ScanEvent uses it to
            /// remove the task.
            /// </summary>
            public bool FinalUIUpdate = false;

            public string Barcode = string.Empty;
            public string Result = string.Empty;
            public string Reason = string.Empty;

            /// <summary>
            /// Chooses the fingerprint path in ValidateMember. It is set only by OnCaptureComplete.
            /// </summary>
            public bool IsFmd = false;
            /// <summary>
            /// Encrypted serialized FMD XML strings. RegistrationFmd is an empty string when no
            /// enrolled template matched.
            /// </summary>
            public string RegistrationFmd = String.Empty;
            public string VerificationFmd = String.Empty;

            public string CustomerName = String.Empty;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Version v = Assembly.GetExecutingAssembly().GetName().Version;
                string strFullVersion = string.Format("{0}.{1}.{2}", v.Major, v.Minor, v.Build); //.Revision ignored, its for other stuff
                this.Title = String.Format("{0} v{1}", this.Title, strFullVersion);

                // Update the bottom with the Copyright year.
                lblCopyright.Content = String.Format(lblCopyright.Content.ToString(), DateTime.Now.Year);

                // Registry Info Updates
                RegistryHelper.RegistryWatcher(ref _lastOfflineSyncRegWatchStarted, RegistryHelper.RegKey.LastOfflineSync, UpdateSyncDetails);
                // Both sync watchers call the same method, which redraws both labels whichever key
                // changed.
                RegistryHelper.RegistryWatcher(ref _failedAttendanceSyncRegWatchStarted, RegistryHelper.RegKey.FailedSyncCount, UpdateSyncDetails);
                // The secret key watcher keeps the sign-in label in step with the registry.
                // OpenCashDrawer_Click depends on that label's text.
                RegistryHelper.RegistryWatcher(ref _signedInRegWatchStarted, RegistryHelper.RegKey.SecretKey, UpdateSignedIn);

                // Signature Pad Registry Watcher
                if (RegistryHelper.ReadRegKey(RegistryHelper.RegKey.SignaturePad) == "1")
                {
                    // The tablet image is 350 by 100 and is saved in the format noted below, and
                    // SignatureDataLoop later reads it as a JPEG.
                    RegistryHelper.RegistryWatcher(ref _sigpadSigning, RegistryHelper.RegKey.SignaturePadControl, SignaturePadSigning, false);
                    sigPlusNET1.SetImageXSize(350);
                    sigPlusNET1.SetImageYSize(100);
                    sigPlusNET1.SetJustifyY(0);
                    sigPlusNET1.SetJustifyX(0);
                    sigPlusNET1.SetJustifyMode(1);
                    sigPlusNET1.SetImagePenWidth(10);
                    sigPlusNET1.SetImageFileFormat(4); // JPG
                    sigPlusNET1.SetSigCompressionMode(1);
                }
            } catch (Exception exc) {
                MessageBox.Show(exc.ToString());                
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Closing only minimizes the window while scanning carries on. MenuItemExit_Click is
            // the only way to really close.
            if (!this.m_bAllowClosing)
            {
                e.Cancel = true;
                this.WindowState = WindowState.Minimized;
            }
        }

        private void MenuItemSettings_Click(object sender, RoutedEventArgs e)
        {
            // Also wired to the sign-in label's mouse-down handler by UpdateSignedIn while the
            // user is signed out.
            CommonFunctions.LaunchOrBringToFront();
        }

        private void MenuItemDoorAccess_Click(object sender, RoutedEventArgs e)
        {
            // Modal: the main window stays blocked until the settings window closes.
            new SettingsWindow { Owner = this }.ShowDialog();
        }

        private void MenuItemExit_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Set first so the Closing event raised during Shutdown is not cancelled.
            this.m_bAllowClosing = true;

            //disposing of the scheduled timers
            if (_Timer != null)
            {
                // Disposing stops further timer callbacks, although a callback already running may
                // still finish.
                _Timer.Dispose();
                _Timer = null;
            }
            if (_TimerSendFile != null)
            {
                _TimerSendFile.Dispose();
                _TimerSendFile = null;
            }

            Application.Current.Shutdown(0);
        }

        private void OpenCashDrawer_Click(object sender, RoutedEventArgs e)
        {
            // The drawer opens only when the signed-in label shows an email on one particular
            // domain. A signed-out label never matches.
            if (lblSignedInValue.Content.ToString().Contains("@syvaria.com"))
            {
                USBSingleton.Instance.CashDrawer.OpenCashDrawer();
            }
        }

        /// <summary>
        /// Works only when the FingerPrint key is "1" and the reader key is longer than one
        /// character, so "0", an empty value or null disables it. It starts the enrollment watcher
        /// once, creates the reader or replaces a stale one, and starts identification when the
        /// reader is idle. If the reader is still not capturing, it blocks the calling thread for 2
        /// seconds and calls itself again. At the end it stores the templates on the reader so
        /// later restarts can reuse them.
        /// </summary>
        private void StartFingerPrintIdentification(Dictionary<int, Fmd> fmds)
        {
            string fingerPrintReader = RegistryHelper.ReadRegKey(RegistryHelper.RegKey.FingerPrintReader);
            if (RegistryHelper.ReadRegKey(RegistryHelper.RegKey.FingerPrint) == "1" && fingerPrintReader != null && fingerPrintReader.Length > 1)
            {
                try
                {
                    logService.Info("Start fingerprint identification");
                    // The watcher is started only once. The by-ref flag records that it is
                    // running.
                    if (!_fingerPrintRegistryWatcherStarted)
                        RegistryHelper.RegistryWatcher(ref _fingerPrintRegistryWatcherStarted, RegistryHelper.RegKey.FingerPrintEnrollingDT, FingerPrintEnrollmentUpdated, false);

                    if (_fingerPrintRegistryWatcherStarted)
                    {
                        // Make sure the identification reader has been properly disposed of.
                        if (_fpReader == null)
                        {
                            logService.Info("fpReader Instantiating1");

                            _fpReader = new SharedLibrary.Types.FingerPrint.FPReader();
                            if (_fpReader != null && _fpReader.response != null && !String.IsNullOrEmpty(_fpReader.response.error))
                            {
                                logService.Error(_fpReader.response.error);
                            }
                        }
                        else if (_fpReader.response.reset == true || _fpReader.isCapturing == false)
                        {
                            if (!String.IsNullOrEmpty(_fpReader.response.error))
                            {
                                logService.Error(_fpReader.response.error);
                            }

                            logService.Info("fpReader Disposing");
                            _fpReader.Dispose();
                            _fpReader = null;

                            logService.Info("fpReader Instantiating2");
                            _fpReader = new SharedLibrary.Types.FingerPrint.FPReader();
                        }
                    }

                    if (_fpReader.isCapturing == false)
                    {
                        // Identification starts when either the argument or the reader already
                        // holds templates. The argument is what gets passed.
                        if (fmds != null || _fpReader.fmds != null)
                            _fpReader.StartIdentification(fmds, OnCaptureComplete);
                    }
                }
                catch (Exception ex)
                {
                    logService.Error(String.Format("Error starting fingerprint: {0}", ex.Message));
                }

                // A missing or idle reader triggers another attempt. This repeats every 2 seconds
                // on the caller's thread until capture is running.
                if (_fpReader == null || _fpReader.isCapturing == false)
                {
                    logService.Info(String.Format("Restarting fingerprint identification in 2 seconds FPNull:{0}; IsCapturing:{1}", (_fpReader == null).ToString(), (_fpReader?.isCapturing != true).ToString()));

                    Thread.Sleep(2000);
                    StartFingerPrintIdentification(fmds);
                }

                // Saving the templates on the reader lets FingerPrintEnrollmentUpdated restart
                // capture with _fpReader.fmds.
                if (_fpReader != null)
                    _fpReader.fmds = fmds;
            }
        }

        /// <summary>
        /// Reacts to the enrollment registry value. "update" reloads templates through
        /// EveryOneHoursJob. A time no more than 5 minutes old means enrollment is in progress, so
        /// capture is cancelled and the check repeats every 2 seconds through recursion. Anything
        /// else resumes capture if it is not running. For example, a value of 10:00 pauses
        /// identification until just after 10:05, and then capture restarts with the stored
        /// templates.
        /// </summary>
        private void FingerPrintEnrollmentUpdated()
        {
            DateTime fpts;
            var strfpts = RegistryHelper.ReadRegKey(RegistryHelper.RegKey.FingerPrintEnrollingDT);

            if (strfpts == "update")
            {
                logService.Info(string.Format("RegistryWatcher FingerPrintEnrollingDT triggered, update fmds"));

                EveryOneHoursJob(null);
                return;
            }

            // The comparison is strict: a timestamp exactly 5 minutes old already counts as
            // finished, and a future timestamp also keeps capture paused.
            if (DateTime.TryParse(strfpts, out fpts) && fpts.AddMinutes(5) > DateTime.Now)
            {
                logService.Info(string.Format("RegistryWatcher FingerPrintEnrollingDT triggered, enrolling"));

                if (_fpReader?.isCapturing == true)
                    _fpReader.CancelCaptureAndCloseReader(null);

                // Marks the reader idle so the later restart recreates it instead of treating it
                // as capturing.
                if (_fpReader != null)
                    _fpReader.isCapturing = false;

                Thread.Sleep(2000);
                FingerPrintEnrollmentUpdated();
            }
            else
            {
                logService.Info(string.Format("RegistryWatcher FingerPrintEnrollingDT triggered, capture mode on"));

                if (_fpReader?.isCapturing != true)
                    StartFingerPrintIdentification(_fpReader?.fmds);
            }
        }

        private void UpdateSyncDetails()
        {
            // Called from registry watcher threads, so the labels are set synchronously through
            // Dispatcher.Invoke.
            this.Dispatcher.Invoke(() => {
                DateTime offlineSyncDateTime;
                var strDateTime = RegistryHelper.ReadRegKey(RegistryHelper.RegKey.LastOfflineSync);
                if (DateTime.TryParse(strDateTime, out offlineSyncDateTime))
                {
                    // The "g" format gives short date and short time. The label turns red once 12
                    // hours or more have passed: a sync at 08:00 is green at 19:59 and red from
                    // 20:00.
                    lblLastOfflineSyncDateTime.Content = offlineSyncDateTime.ToString("g");

                    if (offlineSyncDateTime.AddHours(12.0) <= DateTime.Now)
                        lblLastOfflineSyncDateTime.Foreground = Brushes.Red;
                    else
                        lblLastOfflineSyncDateTime.Foreground = Brushes.Green;
                }
                else
                {
                    // A missing or unparsable value shows "never" in red.
                    lblLastOfflineSyncDateTime.Content = "never";
                    lblLastOfflineSyncDateTime.Foreground = Brushes.Red;
                }

                int sync_count;
                var strCount = RegistryHelper.ReadRegKey(RegistryHelper.RegKey.FailedSyncCount);
                if (int.TryParse(strCount, out sync_count))
                {
                    lblFailedAttSyncCount.Content = sync_count.ToString();

                    // Fewer than three failed syncs show green, so 2 is green and 3 is red. An
                    // unparsable value shows "0" in green.
                    if (sync_count < 3)
                        lblFailedAttSyncCount.Foreground = Brushes.Green;
                    else
                        lblFailedAttSyncCount.Foreground = Brushes.Red;
                }
                else
                {
                    lblFailedAttSyncCount.Content = "0";
                    lblFailedAttSyncCount.Foreground = Brushes.Green;
                }
            });
        }

        private void UpdateSignedIn()
        {
            // Marshalled to the UI thread because registry watchers call it from another thread.
            this.Dispatcher.Invoke(() => {
                // An empty secret key means signed out. The label then becomes a red, clickable
                // prompt that opens the login through MenuItemSettings_Click, whose signature fits
                // MouseButtonEventHandler because MouseButtonEventArgs derives from
                // RoutedEventArgs.
                if(String.IsNullOrEmpty(RegistryHelper.ReadRegKey(RegistryHelper.RegKey.SecretKey)))
                {   // show clickable "Login Now"
                    lblSignedInValue.Content = "No, sign-in now.";
                    lblSignedInValue.Cursor = System.Windows.Input.Cursors.Hand;
                    lblSignedInValue.Foreground = Brushes.Red;
                    lblSignedInValue.PreviewMouseDown += new System.Windows.Input.MouseButtonEventHandler(MenuItemSettings_Click);
                }
                else
                {   // display Email
                    // Unsubscribing with a fresh delegate works because removal matches on target
                    // and method.
                    lblSignedInValue.PreviewMouseDown -= new System.Windows.Input.MouseButtonEventHandler(MenuItemSettings_Click);

                    var Email = RegistryHelper.ReadRegKey(RegistryHelper.RegKey.User);
                    if (String.IsNullOrEmpty(Email))
                    {
                        lblSignedInValue.Content = "Yes";
                    }
                    else
                    {
                        // The user email is stored encrypted and decrypted for display.
                        // OpenCashDrawer_Click checks this displayed text.
                        lblSignedInValue.Content = SharedLibrary.CommonFunctions.DecryptQueryString(Email);
                    }
                    lblSignedInValue.Cursor = System.Windows.Input.Cursors.Arrow;
                    lblSignedInValue.Foreground = Brushes.Green;
                }
            });
        }

        private void SignaturePadSigning()
        {
            // Runs on the UI thread because it touches the tablet control. Only a control value of
            // exactly "signing" starts a session. This method also fires on the "restart", empty
            // and "stop" values that SignatureDataLoop writes, and ignores them.
            this.Dispatcher.Invoke(() =>
            {
                if (sigPlusNET1.TabletConnectQuery())
                {
                    var Signing = RegistryHelper.ReadRegKey(RegistryHelper.RegKey.SignaturePadControl);
                    if (Signing == "signing")
                    {
                        logService.Warn(string.Format("RegistryWatcher SignaturePadSigning triggered - Signing initiated"));
                        sigPlusNET1.Visible = true;
                        // The loop runs on its own thread so that its polling and sleeps do not
                        // block the UI. Any exception ends the session and is logged.
                        new Thread(() => {
                            try {
                                SignatureDataLoop();
                            } catch(Exception ex) {
                                logService.Error("SignatureDataLoop Exception - "+ex.Message);
                            }
                        }).Start();
                    }
                }
                else
                {
                    logService.Error(string.Format("RegistryWatcher SignaturePadSigning triggered - No Signature Pad Detected"));
                    sigPlusNET1.Visible = false;
                    // With no pad connected, the data key is cleared so no stale signature is left
                    // for readers of the registry.
                    RegistryHelper.WriteRegKey(RegistryHelper.RegKey.SignaturePadSigningData, string.Empty);
                } });
        }

        /// <summary>
        /// Clears the data key, enables the tablet, and then polls. Whenever the point count
        /// changes, the signature is re-rendered as a Base64 JPEG and published to the registry
        /// when it differs from the stored value. The session ends after 30 seconds without change,
        /// or when the control key says "stop" or "restart". The control key is read only once the
        /// tablet reports at least one point.
        /// </summary>
        private void SignatureDataLoop()
        {
            string imgdata = string.Empty;
            int dots = -1;
            string regdata = string.Empty;
            DateTime signingTime = DateTime.Now;

            RegistryHelper.WriteRegKey(RegistryHelper.RegKey.SignaturePadSigningData, string.Empty);
            // Writing "restart" makes a loop from an earlier session exit without its stop
            // cleanup. The 500 ms pause gives a loop polling every 300 ms time to read it before
            // the key is cleared.
            RegistryHelper.WriteRegKey(RegistryHelper.RegKey.SignaturePadControl, "restart"); // Clears the flag for restarting this thread
            Thread.Sleep(500);
            RegistryHelper.WriteRegKey(RegistryHelper.RegKey.SignaturePadControl, string.Empty);

            this.Dispatcher.Invoke(() => {
                sigPlusNET1.ClearTablet();
                sigPlusNET1.SetTabletState(1);
            });
            
            string state = string.Empty;

            // The loop runs while the last activity is under 30 seconds old. A change at 12:00:00
            // keeps it going until just after 12:00:30, and setting signingTime to MinValue ends
            // it on the next check.
            while (signingTime > DateTime.Now.AddSeconds(-30))
            {
                if (sigPlusNET1.NumberOfTabletPoints() > 0)
                {

                    // The image is re-rendered only when the point count has changed. The work
                    // runs on the UI thread, which owns the control. A failure is ignored and
                    // keeps the previous image data.
                    if (dots != sigPlusNET1.NumberOfTabletPoints())
                    {
                        try {
                            this.Dispatcher.Invoke(() => {
                                dots = sigPlusNET1.NumberOfTabletPoints();
                                imgdata = ImageToBase64(sigPlusNET1.GetSigImage());
                            });
                        }
                        catch { }
                    }

                    state = RegistryHelper.ReadRegKey(RegistryHelper.RegKey.SignaturePadControl);
                    regdata = RegistryHelper.ReadRegKey(RegistryHelper.RegKey.SignaturePadSigningData);
                    if (state == "stop" || state == "restart")
                    {
                        // Both stop and restart end the loop. The state check after the loop tells
                        // them apart.
                        signingTime = DateTime.MinValue;
                    }
                    else if (state == "clear")
                    {
                        // "clear" wipes the pad and the published data, resets the control key,
                        // and restarts the 30-second window.
                        this.Dispatcher.Invoke(() => {
                            sigPlusNET1.ClearTablet();
                        });
                        RegistryHelper.WriteRegKey(RegistryHelper.RegKey.SignaturePadSigningData, string.Empty);
                        RegistryHelper.WriteRegKey(RegistryHelper.RegKey.SignaturePadControl, string.Empty);
                        signingTime = DateTime.Now;
                    }
                    else if (imgdata != regdata)
                    {
                        // New strokes count as activity, so each published change extends the
                        // session.
                        signingTime = DateTime.Now;
                        RegistryHelper.WriteRegKey(RegistryHelper.RegKey.SignaturePadSigningData, imgdata);
                    }

                    Thread.Sleep(300);
                }
            }

            // After a restart, cleanup is skipped so the newer loop keeps the tablet enabled and
            // visible. After a stop or a timeout, "stop" is written and the pad is disabled and
            // hidden.
            if (state != "restart")
            {
                logService.Warn(string.Format("RegistryWatcher SignaturePadSigning triggered - SigPad Stopped"));

                RegistryHelper.WriteRegKey(RegistryHelper.RegKey.SignaturePadControl, "stop");

                this.Dispatcher.Invoke(() => {
                    sigPlusNET1.SetTabletState(0);
                    sigPlusNET1.Visible = false;
                });
            }
        }

        private string ImageToBase64(System.Drawing.Image image)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                // Convert Image to byte[]

                image.Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg);
                ms.Seek(0, SeekOrigin.Begin);

                // ToArray copies the whole buffer whatever the current position, giving the
                // complete JPEG bytes.
                byte[] imageBytes = ms.ToArray();

                // Convert byte[] to Base64 String
                return Convert.ToBase64String(imageBytes);
            }
        }

        /// <summary>
        /// Called by FPReader after a capture with the template dictionary, the match indexes and
        /// the scanned template. A reader flagged for reset is disposed at once. The task then
        /// mirrors OnInternalScan: a reset event, ValidateMember, copying any returned Customer
        /// into s, and a second event. It restarts identification if needed, and on a grant it
        /// opens the door when enabled and sends files. No event here sets FinalUIUpdate, so these
        /// tasks leave m_dict only through CleanupTaskDictionary.
        /// </summary>
        private void OnCaptureComplete(Dictionary<int, Fmd> fmds, int[][] resultIndexes, Fmd scannedFmd)
        {
            // Once the result from the Capture callback is done executing, the FPReader object is already blank, so to maintain a persistent vector in which to store Fmds between scans of valid members, we need to...
            var fpReader = _fpReader;
            if (fpReader != null && fpReader.response.reset)
            {
                fpReader.Dispose();
                _fpReader = null;
            }

            DateTime dtScanTime = DateTime.Now;
            Task runScan = new Task(() =>
            {
                Fmd m_fmdEnrolled = null;
                Scan s = new Scan();
                s.RegistrationFmd = ""; // Send a blank fmd just so we don't have to send null, since we're passing C# Objects (not anonymous) through WCF
                s.ScanTime = dtScanTime;
                // resultIndexes[0][0] is the first candidate's index, which works as a key because
                // EveryOneHoursJob numbers templates 0..n-1. For example, index 4 selects fmds[4].
                // With no match, RegistrationFmd stays empty and only the scanned template is
                // checked.
                if (resultIndexes.Length > 0)
                {
                    m_fmdEnrolled = fmds[resultIndexes[0][0]];
                    s.RegistrationFmd = DPUruNet.Fmd.SerializeXml(m_fmdEnrolled);
                    if(!string.IsNullOrEmpty(s.RegistrationFmd))
                        s.RegistrationFmd = SharedLibrary.CommonFunctions.EncryptQueryString(s.RegistrationFmd);
                }
                // The scanned template is serialized to XML and encrypted, the same form the
                // stored templates use.
                s.VerificationFmd = DPUruNet.Fmd.SerializeXml(scannedFmd);
                if (!string.IsNullOrEmpty(s.VerificationFmd))
                    s.VerificationFmd = SharedLibrary.CommonFunctions.EncryptQueryString(s.VerificationFmd);
                s.Reason = string.Empty; // Clears this value from the last scan, otherwise it may stay with the object
                s.Result = string.Empty; // Clears this value from the last scan, otherwise it may stay with the object
                s.IsFmd = true;
                s.FinalUIUpdate = false;
                if (ScanEvent != null)
                {
                    ScanEvent(null, new GenericEventArgs<Scan>(s));
                }

                DateTime dtStart = DateTime.UtcNow;
                logService.Info("OnCaptureComplete Start:" + dtStart.ToString());

                // No barcode digits are passed because the fingerprint path does not use them.
                var result = ValidateMember(s, null);

                // A null result means either the online check already filled s, or nothing matched
                // and Result stays empty, which counts as a denial below.
                if (result != null)
                {
                    s.Barcode = result.Barcode;
                    s.Result = result.Result;
                    s.Reason = result.Reason;
                    s.CustomerName = result.CustomerName;
                }

                DateTime dtEnd = DateTime.UtcNow;
                logService.Info("OnCaptureComplete End:" + dtEnd.ToString() + "; Length: " + dtEnd.Subtract(dtStart).TotalMilliseconds.ToString());

                s.FinalUIUpdate = false;
                if (ScanEvent != null)
                {
                    ScanEvent(null, new GenericEventArgs<Scan>(s));
                }

                // Identification restarts when the reader is gone, flagged or idle. It uses the
                // reader's own templates if it still exists, and otherwise those passed to this
                // callback.
                if (_fpReader == null || _fpReader.response.reset || _fpReader.isCapturing == false)
                {

                    logService.Info("fpReader Disposing");
                    Dictionary<int, Fmd> tempFMDs = _fpReader != null ? _fpReader.fmds : fmds;

                    if (_fpReader != null)
                        _fpReader.Dispose();
                    _fpReader = null;

                    StartFingerPrintIdentification(tempFMDs);
                }

                // Access Denied, Exit
                if (!s.Result.Equals(_strAccessGranted, StringComparison.InvariantCultureIgnoreCase))
                    return;

                var opendoor = RegistryHelper.ReadRegKey(RegistryHelper.RegKey.DoorAccessEnabled);
                bool blnOpendoor = false;
                if (!bool.TryParse(opendoor, out blnOpendoor))
                    blnOpendoor = false;

                // Door opening depends on the same bool.TryParse rule as barcode scans.
                if (blnOpendoor)
                    Job.OpenAndCloseDoor();

                // Unlike the barcode path, fingerprint scans send files only after a grant.
                Job.SendFileToByte(null);
            });
            lock (typeof(Main))
                m_dict[dtScanTime] = runScan;
            runScan.Start();
        }
        #endregion


    }
}
