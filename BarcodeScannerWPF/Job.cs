/*
 * Decides locally whether a scanned member may enter, runs the background jobs that keep the local
 * member list and the scan log in step with the back-end service, and drives a door relay over a
 * serial port. ValidateMemberLocal looks a member up in a cached copy of the member CSV, judges
 * access with CheckGetCustomer and queues one attendance row per scan in a shared in-memory table.
 * SendFileToByte drains that queue and appends each row to the attendance CSV, then uploads the
 * whole file. EveryOneHoursJob refreshes the member CSV and reloads the cache. Both jobs use
 * volatile flags to skip overlapping runs, and both lock on the cache type before touching the
 * scan table.
 */
using Hardcodet.Wpf.TaskbarNotification;
using LumenWorks.Framework.IO.Csv;
using SharedLibrary;
using SharedLibrary.BackEndService;
using SharedLibrary.Log4Net;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Data;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Text;
using System.Threading;
using System.Windows;

namespace BarcodeScannerWPF
{
    /// <summary>
    /// Stateless apart from its static fields, so every member is static and the shared state lives
    /// here and in CustomerBarcodeCache.
    /// </summary>
    public sealed class Job
    {
        #region Fields
        /// <summary>
        /// Set while EveryOneHoursJob is syncing members so that a second timer tick returns at
        /// once; every exit path of that method clears it again.
        /// </summary>
        public static volatile bool IsEveryOneHoursJobRunning = false;
        /// <summary>
        /// Same role as the flag above, but for SendFileToByte; it is reset in several finally and
        /// catch blocks so an exception can't leave later runs locked out.
        /// </summary>
        public static volatile bool IsSendToByteFileThread = false;
        /// <summary>
        /// Shared by every method here; each log line is tagged with the method name so entries
        /// from the background jobs and the scan path can be told apart.
        /// </summary>
        public static ILogService logService = new FileLogService(typeof(Job));
        /// <summary>
        /// Built once, when the type is first used, from the instance name in the registry; a later
        /// registry change needs a restart before CheckNet sees it.
        /// </summary>
        public static string checknet = string.Format("https://{0}.syvaria.com/", RegistryHelper.ReadRegKey(RegistryHelper.RegKey.InstanceName));
        /// <summary>
        /// True only when the registry value is exactly "1"; it makes both background jobs return
        /// before doing any work, so a debug install neither syncs nor uploads.
        /// </summary>
        public static bool debug = RegistryHelper.ReadRegKey(RegistryHelper.RegKey.Debug) == "1";
        #endregion


        #region CheckNet
        /// <summary>
        /// Reports whether the service host answers at all. It makes up to three attempts and stops
        /// at the first success, so with a 10 second timeout a host that never answers blocks the
        /// caller for about 30 seconds or more.
        /// </summary>
        public static bool CheckNet()
        {
            logService.Info("[Method : CheckNet]         [Process Started]         [" + checknet + "]");
            DateTime dt_start = DateTime.Now;
            bool status = false;
            int trial = 0;

            using (Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
            {
                while (trial < 3)
                {
                    trial++;
                    try
                    {
                        // A new request object is built on every attempt, because an
                        // HttpWebRequest can't be sent twice.
                        HttpWebRequest request = (HttpWebRequest)WebRequest.Create(checknet);
                        request.Timeout = 10000;
                        request.AllowAutoRedirect = false; // find out if this site is up and don't follow a redirector
                        // HEAD asks only for the headers, so a successful attempt costs no page
                        // body.
                        request.Method = "HEAD";

                        // Getting any response back without an exception counts as online;
                        // HttpWebRequest throws WebException for error status codes, so those
                        // count as failed attempts and lead to a retry.
                        using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                        {
                            logService.Info("[Method : CheckNet]         [Intenet Access]");
                        }

                        status = true;
                        break;
                    }
                    catch (Exception ex)
                    {
                        logService.Error("[Method : CheckNet]         [Trial : " + trial + "]         [Exception " + ex.Message + "]         [ StackTrace " + ex.StackTrace + "]");
                        status = false;
                    }
                }
            }

            TimeSpan ts = DateTime.Now.Subtract(dt_start);
            logService.Info("[Method : CheckNet]         [Process Finished]");
            return status;
        }
        #endregion



        #region ValidateMemberByBarCode

        /// <summary>
        /// Checks a member against the local CSV copy and records the scan. The member is found by
        /// barcode or, when the barcode is blank, by registration fingerprint data. It loads the
        /// cache lazily, copies the single matching row, judges it with CheckGetCustomer and, when
        /// that result should be kept, adds an attendance row for SendFileToByte to pick up later.
        /// It never throws: failures come back as an "Access Denied" Customer with a reason.
        /// </summary>
        public static Customer ValidateMemberLocal(string Barcode, string encRegFmd = null, string encVerFmd = null, bool isFirstCheck = false)
        {
            logService.Info("[Method : ValidateMemberLocal]         [Process Started]" + (!string.IsNullOrWhiteSpace(Barcode) ? " [ByBarcode]" : " [ByFmd]"));
            Customer CustomerObj = new Customer();
            try
            {
                // The configured directory and file names are joined to the base path by plain
                // string concatenation, so each directory setting must carry its own leading and
                // trailing separators.
                string appDataBasePath = PathToDataFiles();

                string ImportFile_Directory = appDataBasePath + ConfigurationManager.AppSettings["ImportFile_Directory"].ToString();
                string ImportCsvFilePath = ImportFile_Directory + ConfigurationManager.AppSettings["FileName"].ToString();
                string AttendanceDir = appDataBasePath + ConfigurationManager.AppSettings["Attendance_Directory"].ToString();
                string AttendanceCSVFileName = ConfigurationManager.AppSettings["Attendance_FileName"].ToString();
                // Without the member file no lookup is possible. That case is answered in the else
                // branch below with a denial that points at the failed sync.
                if (File.Exists(ImportCsvFilePath))
                {
                    DataTable DTable = null;
                    try
                    {
                        // With neither a barcode nor fingerprint data, DTable stays null and
                        // CheckGetCustomer returns "No record found."
                        if (!string.IsNullOrWhiteSpace(Barcode) || !string.IsNullOrWhiteSpace(encRegFmd))
                        {
                            // The cache is loaded once and then reused for every scan. An empty
                            // table counts as not loaded, so a failed or empty load is retried on
                            // the next scan. Passing a null barcode makes GetDataTableFromCsv load
                            // every record.
                            if (CustomerBarcodeCache.BarcodeDataTable == null || CustomerBarcodeCache.BarcodeDataTable.Rows.Count == 0)
                            {
                                CustomerBarcodeCache.BarcodeDataTable = GetDataTableFromCsv(ImportCsvFilePath, null);
                            }

                            DTable = CustomerBarcodeCache.BarcodeDataTable;
                            // Replaces the reference with a one-row copy, or an empty copy when
                            // nothing matches, so the rest of this method works on a private table
                            // and not on the shared cache.
                            DTable = GetTableOfMatchingMember(DTable, Barcode, encRegFmd);
                        }
                        // Gets Barcode, DateTime (UTC), Location, Result and Reason from the
                        // matched row, or a denial when the copy is empty.
                        CustomerObj = CheckGetCustomer(Barcode, DTable);

                        // On the first check only a grant is recorded; any other check records the
                        // result whether it is granted or denied.
                        if ("Access Granted" == CustomerObj.Result || !isFirstCheck)
                        {
                            CustomerObj.RegistrationFmd = encRegFmd;
                            CustomerObj.VerificationFmd = encVerFmd;

                            CheckDirectoryExists(AttendanceDir);

                            // The same lock is taken by SendFileToByte while it removes rows, so
                            // adding and removing rows in the shared scan table never overlap.
                            lock (typeof(CustomerBarcodeCache))
                            {
                                // Created on the first recorded scan with tableOnly true, so only
                                // the columns are built and no file is written; rows are later
                                // appended to the CSV by SendFileToByte.
                                if(CustomerBarcodeCache.ScanDataTable == null)
                                {
                                    CustomerBarcodeCache.ScanDataTable = CreateAttendanceDataTableAndFile(AttendanceDir, AttendanceCSVFileName, true);
                                }

                                // Column names here must match those made in
                                // CreateAttendanceDataTableAndFile; an unknown name would throw
                                // and the scan would go unrecorded.
                                DataRow attendanceRow = CustomerBarcodeCache.ScanDataTable.NewRow();
                                attendanceRow["Barcode"] = CustomerObj.Barcode == null ? "" : CustomerObj.Barcode;
                                attendanceRow["Result"] = CustomerObj.Result;
                                attendanceRow["Reason"] = CustomerObj.Reason;
                                // Written with an explicit pattern, so the CSV text does not
                                // depend on the machine culture; for example "03/07/2024
                                // 14:05:09.120". The value is the UTC time set by
                                // CheckGetCustomer.
                                attendanceRow["DateTime"] = CustomerObj.DateTime.ToString("MM/dd/yyyy HH:mm:ss.fff");
                                attendanceRow["RegistrationFmd"] = CustomerObj.RegistrationFmd == null ? string.Empty : CustomerObj.RegistrationFmd;
                                attendanceRow["VerificationFmd"] = CustomerObj.VerificationFmd == null ? string.Empty : CustomerObj.VerificationFmd;
                                attendanceRow["Location"] = CustomerObj.Location;
                                attendanceRow["CustomerName"] = CustomerObj.CustomerName;
                                CustomerBarcodeCache.ScanDataTable.Rows.Add(attendanceRow);
                            }
                        }
                    }
                    catch (Exception exception)
                    {
                        logService.Error("[Method : ValidateMemberLocal]         [Exception " + exception.Message + "]         [ StackTrace " + exception.StackTrace + "]");
                    }
                    finally
                    {
                        // After a successful match step, DTable holds the per-lookup copy, so
                        // clearing it here leaves the cached rows in place.
                        if (DTable != null)
                        {
                            DTable.Clear();
                            DTable.Dispose();
                        }
                    }
                }
                else
                {
                    // Fields are filled by hand here because CheckGetCustomer is not reached when
                    // the member file is missing.
                    CustomerObj.Barcode = Barcode;
                    CustomerObj.Location = RegistryHelper.ReadRegKey(RegistryHelper.RegKey.CashDrawerName);
                    CustomerObj.DateTime = DateTime.UtcNow;
                    CustomerObj.Result = "Access Denied";
                    CustomerObj.Reason = "Network problem and local database not synced properly, please contact your admininistartor.";
                    logService.Info("[Method : ValidateMemberLocal]         [DTable Is NULL]         [Barcode : " + Barcode + "]         [Result : Access Denied], Local file not exists.");
                }
            }
            catch (System.Exception exception)
            {
                // Outer safety net, for example for a missing appSettings key, where ToString on
                // null throws; the caller still gets a usable denial.
                CustomerObj.Barcode = Barcode;
                CustomerObj.Location = RegistryHelper.ReadRegKey(RegistryHelper.RegKey.CashDrawerName);
                CustomerObj.DateTime = DateTime.UtcNow;
                CustomerObj.Result = "Access Denied";
                CustomerObj.Reason = "Some Error Occurred : Please contact your administartor.";
                logService.Error("[Method : ValidateMemberLocal]         [Exception " + exception.Message + "]         [ StackTrace " + exception.StackTrace + "]");
            }
            finally
            {
                logService.Info("[Method : ValidateMemberLocal]         Process Completed");
            }
            return CustomerObj;
        }
        #endregion

        /// <summary>
        /// Root folder for the import, attendance, archive and log files, under the all-users
        /// application data folder, so every Windows user on the machine shares the same data.
        /// </summary>
        public static string PathToDataFiles()
        {
            var basePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            return string.Format(@"{0}\syvaRia\{1}", basePath, "brivaTo Barcode Scanner");
        }

        #region Save Attendance To Byte CSV File
        /// <summary>
        /// Timer callback that sends the queued scans and then uploads the attendance CSV. It first
        /// moves each queued scan row from the in-memory table to the attendance file, calling the
        /// service per scan when online. It then uploads the whole file and, on a confirmed upload,
        /// moves it to the archive folder; the FailedSyncCount registry value counts uploads in a
        /// row that did not finish.
        /// </summary>
        public static void SendFileToByte(object state)
        {
            logService.Info("[Method : SendFileToByte]         [Process Started]");
            if (debug)
            {
                return;
            }

            string appDataBasePath = PathToDataFiles();

            string Attendance_Directory = appDataBasePath + ConfigurationManager.AppSettings["Attendance_Directory"].ToString();
            string Attendance_FileName = ConfigurationManager.AppSettings["Attendance_FileName"].ToString();
            string ImportFile_Archived_Directory = appDataBasePath + ConfigurationManager.AppSettings["ImportFile_Archived_Directory"].ToString();
            string Attendance_Archived_Directory = appDataBasePath + ConfigurationManager.AppSettings["Attendance_Archived_Directory"].ToString();

            // Checked after the paths are read but before any work, so an overlapping tick only
            // logs and leaves.
            if (IsSendToByteFileThread)
            {
                logService.Info("[Method : SendFileToByte]         [Another thread already running, so process terminated]");
                logService.Info("[Method : SendFileToByte]         [Process Completed]");
                return;
            }

            IsSendToByteFileThread = true;
            try
            {
                #region Upload the barcode file to web server
                // Rows are taken one at a time from the front of the queue. Only the removal is
                // done under the lock, so scans can keep arriving during the slower network calls.
                if (CustomerBarcodeCache.ScanDataTable != null && CustomerBarcodeCache.ScanDataTable.Rows.Count > 0)
                {
                    while (CustomerBarcodeCache.ScanDataTable.Rows.Count > 0)
                    {
                        DataTable dtRow;
                        lock (typeof(CustomerBarcodeCache))
                        {
                            DataRow dRow = CustomerBarcodeCache.ScanDataTable.Rows[0];
                            // Clone copies only the schema; ImportRow then copies the single row,
                            // so the row survives its removal from the shared table.
                            dtRow = CustomerBarcodeCache.ScanDataTable.Clone();
                            dtRow.ImportRow(dRow);
                            CustomerBarcodeCache.ScanDataTable.Rows.RemoveAt(0);
                        }
                        try
                        {
                            #region Barcode app code update
                            try
                            {
                                // CheckNet runs once per queued row, so with the host down each
                                // row can wait through all three timed-out attempts before being
                                // written to the file.
                                if (CheckNet())
                                {
                                    // Only the barcode, club number and decrypted secret key are
                                    // sent; the result and fingerprint columns travel only in the
                                    // CSV upload below.
                                    using (BarcodeScannerClient objBarcode = CommonFunctionsWCF.GetBarcodeScannerEndPoint())
                                    {
                                        DataRow dr = dtRow.Rows[0];
                                        CustomerBarcodeValidationRequest CustomerObj = new CustomerBarcodeValidationRequest();
                                        CustomerObj.Barcode = dr["Barcode"].ToString();
                                        CustomerObj.ClubNumber = RegistryHelper.ReadRegKey(RegistryHelper.RegKey.ClubNum);
                                        CustomerObj.SecretKey = CommonFunctions.DecryptQueryString(RegistryHelper.ReadRegKey(RegistryHelper.RegKey.SecretKey), false);
                                        CustomerBarcodeValidationResponse ret_CustomerByBarcode = objBarcode.ValidateCustomerByBarcode(CustomerObj);
                                        logService.Info("[Method : SendFileToByte]         [ Succeeded to send attendance via WCF ]");
                                    }
                                }
                            }
                            catch (Exception wcex)
                            {
                                logService.Error("[Method : SendFileToByte]         [Exception " + wcex.Message + "]         [ StackTrace " + wcex.StackTrace + "]         [ Failed to send attendance via WCF, creating offline file...]");
                            }
                            #endregion
                        }
                        finally
                        {
                            // In finally, so every dequeued row reaches the attendance CSV whether
                            // or not the service call worked. Append mode writes no header, and a
                            // file created here starts without one.
                            GenerateCSVFiles(dtRow, Attendance_Directory, Attendance_FileName, ",", true);
                            dtRow.Dispose();
                        }
                    }
                }
                #endregion

                try
                {
                    #region Attendance File Upload
                    byte[] buffer;
                    int length;
                    int offset;
                    int readBytes;
                    DateTime dt_start;
                    TimeSpan ts;
                    string AttendanceFileName;
                    int result;

                    try
                    {
                        CheckDirectoryExists(Attendance_Directory);

                        // When there is no attendance file, nothing is uploaded and
                        // FailedSyncCount is left unchanged.
                        if (File.Exists(Attendance_Directory + Attendance_FileName))
                        {
                            using (FileStream stream = new FileStream(Attendance_Directory + Attendance_FileName, FileMode.Open, FileAccess.Read))
                            {
                                // The whole file is read into one buffer. The loop repeats because
                                // Stream.Read may return fewer bytes than asked for; a return of 0
                                // ends it early if the file got shorter.
                                buffer = new byte[stream.Length];
                                length = Convert.ToInt32(stream.Length);
                                offset = 0;
                                while (length > 0)
                                {
                                    readBytes = stream.Read(buffer, offset, length);
                                    if (readBytes == 0)
                                    { break; }
                                    offset += readBytes;
                                    length -= readBytes;
                                }
                            }

                            // enable TLS 1.2
                            ServicePointManager.SecurityProtocol = ServicePointManager.SecurityProtocol | SecurityProtocolType.Tls12;
                            using (BarcodeScannerClient objBarcode = CommonFunctionsWCF.GetBarcodeScannerEndPoint())
                            {
                                dt_start = DateTime.UtcNow; try
                                {
                                    CustomerAttendanceFileUploadRequest attendance = new CustomerAttendanceFileUploadRequest();
                                    attendance.ClubNumber = RegistryHelper.ReadRegKey(RegistryHelper.RegKey.ClubNum);
                                    attendance.SecretKey = CommonFunctions.DecryptQueryString(RegistryHelper.ReadRegKey(RegistryHelper.RegKey.SecretKey), false);
                                    attendance.Bytes = buffer;
                                    attendance.FileName = Attendance_FileName;
                                    CustomerAttendanceFileUploadResponse uploadResponse = objBarcode.UploadAttendanceFile(attendance);

                                    ts = DateTime.UtcNow.Subtract(dt_start);

                                    // Success is shown by the literal "File Uploaded" in the
                                    // response's Error field; any other text counts as a failed
                                    // sync.
                                    if (attendance != null && !string.IsNullOrEmpty(uploadResponse.Error) && uploadResponse.Error == "File Uploaded")
                                    {
                                        CheckDirectoryExists(Attendance_Archived_Directory);
                                        // Because the file is still in the attendance folder, this
                                        // always yields a timestamped name, for example
                                        // "scans.csv" becomes "scans_<ticks>.csv", so archived
                                        // uploads never collide.
                                        AttendanceFileName = CheckFileExists(Attendance_Directory, Attendance_FileName);
                                        FileMoveRename(Attendance_Directory + Attendance_FileName, Attendance_Archived_Directory + AttendanceFileName);
                                        // Moving the file away means the next run starts a new
                                        // attendance file; the counter goes back to 0 after a good
                                        // upload.
                                        RegistryHelper.WriteRegKey(RegistryHelper.RegKey.FailedSyncCount, Convert.ToString(0));
                                    }
                                    else
                                    {
                                        // A missing or non-numeric registry value starts the count
                                        // at 0, so after this increment it reads "1".
                                        result = 0;
                                        if (!Int32.TryParse(RegistryHelper.ReadRegKey(RegistryHelper.RegKey.FailedSyncCount), out result))
                                        {
                                            result = 0;
                                        }
                                        RegistryHelper.WriteRegKey(RegistryHelper.RegKey.FailedSyncCount, Convert.ToString(++result));
                                    }

                                    logService.Info("[Method : SendFileToByte]         [File Upload Successful]         [Call time (s):" + ts.TotalSeconds + "]");
                                }
                                catch (Exception exception)
                                {
                                    // A thrown call counts as a failed sync just like a rejected
                                    // upload, and the elapsed time is logged to help tell timeouts
                                    // apart.
                                    TimeSpan tt = DateTime.UtcNow.Subtract(dt_start);
                                    result = 0;
                                    if (!Int32.TryParse(RegistryHelper.ReadRegKey(RegistryHelper.RegKey.FailedSyncCount), out result))
                                    {
                                        result = 0;
                                    }
                                    RegistryHelper.WriteRegKey(RegistryHelper.RegKey.FailedSyncCount, Convert.ToString(++result));
                                    logService.Error("[Method : SendFileToByte]         [Exception " + exception.Message + "]         [ StackTrace " + exception.StackTrace + "]         [Call time (s):" + tt.TotalSeconds + "]");
                                }
                                finally
                                {
                                    try
                                    {
                                        // The channel is aborted instead of closed, so teardown
                                        // never waits on the service.
                                        objBarcode.Abort();
                                    }
                                    catch { objBarcode.Abort(); }
                                }
                            }
                        }
                    }
                    catch (Exception exception)
                    {
                        // Reached when reading the file or building the client fails; it also
                        // counts as a failed sync.
                        result = 0;
                        if (!Int32.TryParse(RegistryHelper.ReadRegKey(RegistryHelper.RegKey.FailedSyncCount), out result))
                        {
                            result = 0;
                        }
                        RegistryHelper.WriteRegKey(RegistryHelper.RegKey.FailedSyncCount, Convert.ToString(++result));
                        IsSendToByteFileThread = false;
                        logService.Error("[Method : SendFileToByte]         [Error in File Upload]         [Exception " + exception.Message + "]         [ StackTrace " + exception.StackTrace + "]");
                    }
                    #endregion
                }
                finally
                {
                    // Clears the flag even when the queue-draining part above throws, because this
                    // finally sits inside the outer try.
                    IsSendToByteFileThread = false;
                }
            }
            catch (Exception exception)
            {
                IsSendToByteFileThread = false;
                logService.Error("[Method : SendFileToByte]         [Error]         [Exception " + exception.Message + "]         [ StackTrace " + exception.StackTrace + "]");
            }
            finally
            {
                IsSendToByteFileThread = false;
            }
            logService.Info("[Method : SendFileToByte]         [Process Completed]");
        }

        /// <summary>
        /// Deletes CSV files in the folder and all its subfolders once their creation date is 30 or
        /// more calendar days back; for example a file created 30 days ago is removed and one
        /// created 29 days ago is kept. The first failing delete ends the pass, and the error is
        /// logged.
        /// </summary>
        private static void Delete30DaysOldFile(string filePath)
        {
            try
            {
                if (Directory.Exists(filePath))
                {
                    var files = new DirectoryInfo(filePath).GetFiles("*.csv", SearchOption.AllDirectories);
                    Array.ForEach(files, file =>
                    {
                        // Only calendar dates are compared, so the time of day at which the file
                        // was created does not matter.
                        if (file.CreationTime.Date <= DateTime.Today.AddDays(-30))
                        {
                            file.Delete();
                        }
                    });
                }
            }
            catch (Exception exception)
            {
                logService.Error("[Method : Delete30DaysOldFile]         [Error in File Delete]         [Exception " + exception.Message + "]         [ StackTrace " + exception.StackTrace + "]");
            }
        }
        #endregion
        #region Every One Hours Job - Client Database sync.
        /// <summary>
        /// Timer callback that replaces the local member CSV with a fresh list from the service and
        /// reloads the cache. It returns the service response, or an empty response when debug is
        /// on, the host is offline or another run is in progress.
        /// </summary>
        public static CustomerDetailResponse EveryOneHoursJob(object state)
        {
            CustomerDetailResponse CustomerDetailResponseObj = new CustomerDetailResponse();
            if (debug)
            {
                return CustomerDetailResponseObj;
            }
            if (CheckNet())
            {
                string appDataBasePath = PathToDataFiles();
                string LogsDirectory = appDataBasePath + @"\ScannerLog\";
                string ImportFile_Archived_Directory = appDataBasePath + ConfigurationManager.AppSettings["ImportFile_Archived_Directory"].ToString();
                string Attendance_Archived_Directory = appDataBasePath + ConfigurationManager.AppSettings["Attendance_Archived_Directory"].ToString();

                // Runs before the overlap check below, so clean-up happens even on a tick that
                // then backs out. Only .csv files are removed, including under the log folder.
                Delete30DaysOldFile(Attendance_Archived_Directory);
                Delete30DaysOldFile(ImportFile_Archived_Directory);
                Delete30DaysOldFile(LogsDirectory);

                logService.Info("[Method : EveryOneHoursJob]         [Process Started]");
                if (IsEveryOneHoursJobRunning)
                {
                    logService.Info("[Method : EveryOneHoursJob]         [Another thread already running, so process terminated]");
                    logService.Info("[Method : EveryOneHoursJob]         [Process Completed]");
                    return CustomerDetailResponseObj;
                }
                try
                {
                    IsEveryOneHoursJobRunning = true;

                    string ImportFile_Directory = appDataBasePath + ConfigurationManager.AppSettings["ImportFile_Directory"].ToString();
                    string FileName = ConfigurationManager.AppSettings["FileName"].ToString();

                    // enable TLS 1.2
                    ServicePointManager.SecurityProtocol = ServicePointManager.SecurityProtocol | SecurityProtocolType.Tls12;

                    // Barcode app code update
                    using (BarcodeScannerClient objBarcode = CommonFunctionsWCF.GetBarcodeScannerEndPoint())
                    {
                        var dt_start = DateTime.UtcNow;


                        try
                        {
                            CustomerDetailRequest CustomerDetailObj = new CustomerDetailRequest();
                            CustomerDetailObj.ClubNumber = RegistryHelper.ReadRegKey(RegistryHelper.RegKey.ClubNum);
                            CustomerDetailObj.SecretKey = CommonFunctions.DecryptQueryString(RegistryHelper.ReadRegKey(RegistryHelper.RegKey.SecretKey), false);
                            // Any failure from here on leaves the current member file and cache as
                            // they are, so scans keep using the last good copy.
                            CustomerDetailResponseObj = objBarcode.GetCustomerDetailsByClubNumber(CustomerDetailObj);

                            var ts = DateTime.UtcNow.Subtract(dt_start);

                            #region Archived OnlineMemberBarcodes and create Local CSV

                            // An empty member list is ignored and does not wipe the local file.
                            if (CustomerDetailResponseObj != null && CustomerDetailResponseObj.Customers.Length != 0)
                            {
                                DataTable DTable = null;
                                try
                                {
                                    DTable = ConvertToDataTable(CustomerDetailResponseObj.Customers);
                                    CheckDirectoryExists(ImportFile_Directory);
                                    // If the base file exists, the new list goes to a timestamped
                                    // name next to it, so the old copy stays usable until the swap
                                    // below.
                                    FileName = CheckFileExists(ImportFile_Directory, FileName);
                                    // Written with a header row, because GetDataTableFromCsv reads
                                    // the column names from the first line.
                                    GenerateCSVFiles(DTable, ImportFile_Directory, FileName, ",");

                                    CheckDirectoryExists(ImportFile_Archived_Directory);
                                    // With a new timestamped file beside the base file, the old
                                    // base file goes to the archive under the new timestamped
                                    // name, and the new file then takes the base name. For
                                    // example, with "members.csv" present, "members_<ticks>.csv"
                                    // is written, the old "members.csv" is archived as
                                    // "members_<ticks>.csv" and the new file is renamed
                                    // "members.csv". On a first sync only one file exists and no
                                    // move happens.
                                    if (Directory.EnumerateFiles(ImportFile_Directory, "*.csv").Count() > 1)
                                    {
                                        FileMoveRename(ImportFile_Directory + ConfigurationManager.AppSettings["FileName"].ToString(), ImportFile_Archived_Directory + FileName);
                                        FileMoveRename(ImportFile_Directory + FileName, ImportFile_Directory + ConfigurationManager.AppSettings["FileName"].ToString());
                                    }
                                    // Reloads the whole file into the cache, so the next scan sees
                                    // the new members without a restart.
                                    CustomerBarcodeCache.BarcodeDataTable = GetDataTableFromCsv(ImportFile_Directory + ConfigurationManager.AppSettings["FileName"].ToString(), null);
                                    // Stored as local time text in the current culture.
                                    RegistryHelper.WriteRegKey(RegistryHelper.RegKey.LastOfflineSync, DateTime.Now.ToString());
                                }
                                catch (Exception exception)
                                {
                                    logService.Error("[Method : EveryOneHoursJob]         [Exception " + exception.Message + "]         [ StackTrace " + exception.StackTrace + "]");
                                }
                                finally
                                {
                                    if (DTable != null)
                                    {
                                        DTable.Clear();
                                        DTable.Dispose();
                                    }
                                }
                            }
                            #endregion
                            logService.Info("[Method : EveryOneHoursJob]         [Call time (s):" + ts.TotalSeconds + "]");
                        }
                        catch (Exception exception)
                        {
                            var ts = DateTime.UtcNow.Subtract(dt_start);
                            IsEveryOneHoursJobRunning = false;
                            logService.Error("[Method : EveryOneHoursJob]         [Exception " + exception.Message + "]         [ StackTrace " + exception.StackTrace + "]         [Call time (s):" + ts.TotalSeconds + "]");
                        }
                        finally
                        {
                            try
                            {
                                // Aborted rather than closed; the catch falls back to Close if
                                // Abort itself throws.
                                objBarcode.Abort();
                            }
                            catch { objBarcode.Close(); }
                            IsEveryOneHoursJobRunning = false;
                        }
                    }
                }
                catch (Exception exception)
                {
                    logService.Error("[Method : EveryOneHoursJob]         [Exception " + exception.Message + "]         [ StackTrace " + exception.StackTrace + "]");
                }
                finally
                {
                    IsEveryOneHoursJobRunning = false;
                    logService.Info("[Method : EveryOneHoursJob]         [Process Completed]");
                }
            }
            return CustomerDetailResponseObj;
        }
        #endregion


        /// <summary>
        /// Applies the access rules to the first row of the lookup result and returns a Customer
        /// carrying the decision. The checks run in this order: not in either listed status, end
        /// date today or later, IsAllowAccess, then club rules. Each failing step sets its own
        /// denial reason. A value that can't be converted raises an exception, and the catch then
        /// fills in "Access Denied" wherever Result or Reason is still empty.
        /// </summary>
        private static Customer CheckGetCustomer(string Barcode, DataTable DTable)
        {
            logService.Info("[Method : CheckGetCustomer]         [Process Started]" + (!string.IsNullOrWhiteSpace(Barcode) ? " [ByBarcode]" : " [ByFmd]"));

            Customer CustomerObj = new Customer();
            CustomerObj.Barcode = Barcode;
            CustomerObj.DateTime = DateTime.UtcNow;
            CustomerObj.Location = RegistryHelper.ReadRegKey(RegistryHelper.RegKey.CashDrawerName);
            try
            {
                if (DTable != null && DTable.Rows.Count > 0)
                {
                    // The name is filled in for every matched member, denied or not, so the
                    // attendance row shows who tried to enter.
                    CustomerObj.CustomerName = DTable.Rows[0]["FirstName"].ToString() + " " + DTable.Rows[0]["LastName"].ToString();

                    if (DTable.Rows[0]["StatusID"].ToString() != "12" && DTable.Rows[0]["StatusID"].ToString() != "16") //Not a terminated member
                    {
                        DateTime MembershipPlanContractEndDate = DateTime.MinValue;
                        // Accepts a normal date string first; if that fails, a number is read as
                        // an OLE Automation day count, so 45000.5 means day 45000 at noon. If both
                        // fail, the date stays MinValue and the member is treated as expired.
                        if (!DateTime.TryParse(DTable.Rows[0]["MembershipPlanContractEndDate"].ToString(), out MembershipPlanContractEndDate))
                        {
                            double parsedDate = 0;
                            if (Double.TryParse(DTable.Rows[0]["MembershipPlanContractEndDate"].ToString(), out parsedDate))
                            {
                                MembershipPlanContractEndDate = DateTime.FromOADate(parsedDate);
                            }
                        }


                        // Only the date parts are compared, so a membership ending today still
                        // grants access until midnight local time.
                        if (MembershipPlanContractEndDate.Date >= DateTime.Now.Date)
                        {
                            // Only 1, 0 and 2 are handled; any other number leaves Result and
                            // Reason unset, and text that isn't a number throws and ends up in the
                            // catch below.
                            if (Convert.ToInt32(DTable.Rows[0]["IsAllowAccess"].ToString().Trim()) == 1)
                            {
                                // A transferable membership works at any club; otherwise the
                                // member's club number must equal the one stored in the registry.
                                // Text other than "True" or "False" makes Convert.ToBoolean throw.
                                if (Convert.ToBoolean(DTable.Rows[0]["IsTransferable"].ToString().Trim()) || DTable.Rows[0]["ClubNumber"].ToString() == RegistryHelper.ReadRegKey(RegistryHelper.RegKey.ClubNum))
                                {
                                    CustomerObj.Result = "Access Granted";
                                    CustomerObj.Reason = "N/A";
                                }
                                else if (!Convert.ToBoolean(DTable.Rows[0]["IsTransferable"].ToString().Trim()))
                                {
                                    CustomerObj.Result = "Access Denied";
                                    CustomerObj.Reason = "Member's current membership does not allow reciprocity.";
                                }
                                else
                                {
                                    CustomerObj.Result = "Access Denied";
                                    CustomerObj.Reason = "Invalid " + (!string.IsNullOrWhiteSpace(Barcode) ? "Barcode" : "FingerPrint") + " or " + (!string.IsNullOrWhiteSpace(Barcode) ? "Barcode" : "FingerPrint") + " details not synced with Local database, please check your internet and retry.";
                                }
                            }
                            else if (Convert.ToInt32(DTable.Rows[0]["IsAllowAccess"].ToString().Trim()) == 0)
                            {
                                CustomerObj.Result = "Access Denied";
                                CustomerObj.Reason = "Member's current status does not allow door access.";
                            }
                            else if (Convert.ToInt32(DTable.Rows[0]["IsAllowAccess"].ToString().Trim()) == 2)
                            {
                                CustomerObj.Result = "Access Denied";
                                CustomerObj.Reason = "Member has been assigned an attribute named 'Prevent Door Access'.";
                            }
                        }
                        else
                        {
                            CustomerObj.Result = "Access Denied";
                            CustomerObj.Reason = "Membership Expired.";
                        }
                    }
                    else
                    {
                        CustomerObj.Result = "Access Denied";
                        CustomerObj.Reason = "Terminated Member.";
                    }
                }
                else
                {
                    logService.Info("[Method : CheckGetCustomer]         [DTable Is NULL DTable.Rows.Count Is 0]         [Barcode : " + Barcode + "]         [Result : Access Denied], No records in File.");
                    CustomerObj.Result = "Access Denied";
                    CustomerObj.Reason = "No record found.";
                }
            }
            catch (System.Exception ex)
            {
                // Keeps a reason already chosen above and fills in only the empty fields, so a
                // failure midway still reports a denial.
                if (String.IsNullOrEmpty(CustomerObj.Reason))
                {
                    CustomerObj.Reason = "Access Denied";
                }
                if (String.IsNullOrEmpty(CustomerObj.Result))
                {
                    CustomerObj.Result = "Access Denied";
                }

                logService.Error("[Method : CheckGetCustomer]         [Exception " + ex.Message + "]         [ StackTrace " + ex.StackTrace + "]");
            }
            finally
            {
                logService.Info("[Method : CheckGetCustomer]         [Process Completed]");
            }
            return CustomerObj;
        }

        /// <summary>
        /// Builds the schema of the in-memory scan queue and, unless tableOnly is set, writes a
        /// header-only attendance file when none exists. The column order here is the column order
        /// of every attendance CSV. Returns null if building fails.
        /// </summary>
        private static DataTable CreateAttendanceDataTableAndFile(string AttendanceDir, string AttendanceCSVFileName, bool tableOnly = false)
        {
            using (DataTable dt = new DataTable())
            {
                try
                {
                    logService.Info("[Method : CreateAttendanceFile]         [Process Started]");
                    dt.Columns.Add("Barcode");
                    dt.Columns.Add("Result");
                    dt.Columns.Add("Reason");
                    dt.Columns.Add("DateTime");
                    dt.Columns.Add("RegistrationFmd");
                    dt.Columns.Add("VerificationFmd");
                    dt.Columns.Add("Location");
                    dt.Columns.Add("CustomerName");

                    // The file check comes after the columns are added, so the header written here
                    // lists all eight names.
                    if (!tableOnly && !File.Exists(AttendanceDir + AttendanceCSVFileName))
                    {
                        GenerateCSVFiles(dt, AttendanceDir, AttendanceCSVFileName, ",");
                    }

                    return dt;

                }
                catch (Exception exception)
                {
                    logService.Error("[Method : CreateAttendanceFile]         [Exception " + exception.Message + "]         [ StackTrace " + exception.StackTrace + "]");
                }
                finally
                {
                    logService.Info("[Method : CreateAttendanceFile]         Process Completed");
                }
            }
            return null;
        }

        /// <summary>
        /// Writes a DataTable as delimited text at directory plus filename. It creates or
        /// overwrites the file with a header line, or appends data rows only when appendRowsOnly is
        /// set. Header names are written as they are, while each value is wrapped in quotes with
        /// any inner quotes doubled, so He said "hi" becomes "He said ""hi""". The Error and
        /// ExtensionData columns are removed from the caller's table itself before writing. Errors
        /// are logged and rethrown.
        /// </summary>
        public static void GenerateCSVFiles(DataTable table, string directory, string filename, string seperateChar, bool appendRowsOnly = false)
        {
            using (StreamWriter sw = new StreamWriter(directory + filename, appendRowsOnly))
            {
                logService.Info("[Method : GenerateCSVFiles]         [Process Started]");
                try
                {
                    // Remove the Error \ ExtensionData columns of the service data contracts
                    if (table.Columns.Contains("Error"))
                        table.Columns.Remove("Error");
                    // These two columns exist on tables built from the service data contracts by
                    // ConvertToDataTable; removing them keeps the member CSV to data fields only.
                    if (table.Columns.Contains("ExtensionData"))
                        table.Columns.Remove("ExtensionData");


                    //headers  
                    string seperate = "";
                    StringBuilder sb;
                    // Skipped in append mode, so adding rows to an existing file does not insert a
                    // second header in the middle.
                    if (!appendRowsOnly)
                    {
                        sb = new StringBuilder();
                        foreach (DataColumn column in table.Columns)
                        {
                            sb.Append(seperate).Append(column.ColumnName);
                            seperate = seperateChar;
                        }
                        sw.WriteLine(sb.ToString());
                    }

                    foreach (DataRow row in table.Rows)
                    {
                        seperate = "";
                        sb = new StringBuilder();
                        foreach (DataColumn column in table.Columns)
                        {
                            // Every field is quoted, so a value with the separator or a line break
                            // stays one field for CsvReader.
                            sb.Append(seperate).Append('"').Append(row[column.ColumnName].ToString().Replace("\"", "\"\"")).Append('"');
                            seperate = seperateChar;
                        }
                        sw.WriteLine(sb.ToString());
                    }
                }
                catch (Exception exception)
                {
                    logService.Error("[Method : GenerateCSVFiles]         [Exception " + exception.Message + "]         [ StackTrace " + exception.StackTrace + "]");
                    // Rethrown so the caller's catch decides what to do; the sync job, for
                    // example, then keeps the old member file.
                    throw;
                }
                finally
                {
                    if (sw != null) { sw.Close(); }
                    logService.Info("[Method : GenerateCSVFiles]         [Process Completed]");
                }
            }
        }

        /// <summary>
        /// Returns a file name that is free in the folder: the given name when no file of that name
        /// exists, otherwise the name with "_" and the current tick count placed before the
        /// extension. Returns an empty string if the check throws.
        /// </summary>
        public static string CheckFileExists(string directorypath, string filename)
        {
            string validfilename = string.Empty;
            logService.Info("[Method : CheckFileExists]         [Process Started]");
            try
            {
                if (File.Exists(directorypath + filename))
                {
                    // Ticks change every 100 nanoseconds, so two names made in a row are different
                    // in practice.
                    validfilename = Path.GetFileNameWithoutExtension(filename) + "_" + DateTime.Now.Ticks + Path.GetExtension(filename);
                }
                else
                {
                    validfilename = filename;
                }
            }
            catch (System.Exception exception)
            {
                validfilename = string.Empty;
                logService.Error("[Method : CheckFileExists]         [Exception " + exception.Message + "]         [ StackTrace " + exception.StackTrace + "]");
            }
            finally
            {
                logService.Info("[Method : CheckFileExists]         [Process Completed]");
            }
            return validfilename;
        }

        /// <summary>
        /// Creates the whole path when it is missing, including parent folders; an existing folder
        /// is left alone.
        /// </summary>
        public static void CheckDirectoryExists(string directorypath)
        {
            if (!Directory.Exists(directorypath))
            {
                System.IO.Directory.CreateDirectory(directorypath);
            }
        }

        /// <summary>
        /// Moves or renames one file. File.Move throws when the target already exists or the source
        /// is missing; such errors are only logged, so the caller carries on as if the move had
        /// worked.
        /// </summary>
        public static void FileMoveRename(string fromdirectorypath, string todirectorypath)
        {
            try
            {
                System.IO.File.Move(fromdirectorypath, todirectorypath);
            }
            catch (System.Exception exception)
            {
                logService.Error("[Method : FileMoveRename]         [Exception " + exception.Message + "]         [ StackTrace " + exception.StackTrace + "]");
            }
        }

        /// <summary>
        /// Turns a list of objects into a DataTable with one column per public property of T, found
        /// through TypeDescriptor. Nullable property types become their underlying type, and null
        /// values are stored as DBNull. Returns null instead of throwing on any failure.
        /// </summary>
        public static DataTable ConvertToDataTable<T>(IList<T> data)
        {
            DataTable table = new DataTable();
            try
            {
                // The same property collection is used for the columns and for every row, so
                // column order and value order always match.
                PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(typeof(T));
                foreach (PropertyDescriptor prop in properties)
                {
                    table.Columns.Add(prop.Name, Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType);
                }

                foreach (T item in data)
                {
                    DataRow row = table.NewRow();
                    foreach (PropertyDescriptor prop in properties)
                    {
                        row[prop.Name] = prop.GetValue(item) ?? DBNull.Value;
                    }
                    table.Rows.Add(row);
                }
            }
            catch (Exception exception)
            {
                table.Clear();
                table.Dispose();
                table = null;
                logService.Error("[Method : ConvertToDataTable]         [Exception " + exception.Message + "]         [ StackTrace " + exception.StackTrace + "]");
                return table;
            }
            return table;
        }

        /// <summary>
        /// Copies the current CSV record into a new row by position, so the table's columns must
        /// have been built in the same order as the file's headers.
        /// </summary>
        static void AddDataRowToTableFromCsvReader(DataTable dt, CachedCsvReader csv)
        {
            // make a note of the data fields
            DataRow _dataRow = dt.NewRow();
            for (int counter = 0; counter < dt.Columns.Count; counter++)
            {
                _dataRow[counter] = csv[counter];
            }
            dt.Rows.Add(_dataRow);
        }
        /// <summary>
        /// Reads a CSV whose first line holds the headers into a DataTable with one text column per
        /// header. With a barcode, or else with regFmd, only the first record whose Barcode or Fmd
        /// field equals it exactly is kept; with neither, every record is loaded. Returns null when
        /// reading fails.
        /// </summary>
        public static DataTable GetDataTableFromCsv(string path, string barcode, string regFmd = null)
        {
            var dataTable = new DataTable();
            try
            {

                // The true argument tells the reader that the first line is the header row.
                using (var csv = new CachedCsvReader(new StreamReader(path), true))
                {
                    // Short records are padded with empty fields, and a record that can't be
                    // parsed is skipped, so one bad line doesn't abort the whole load.
                    csv.MissingFieldAction = MissingFieldAction.ReplaceByEmpty;
                    csv.DefaultParseErrorAction = ParseErrorAction.AdvanceToNextLine;

                    // Field headers will automatically be used as column names
                    string[] headers = csv.GetFieldHeaders();

                    foreach (string s in headers)
                    {
                        dataTable.Columns.Add(s);
                    }



                    // Fetch the indexes of the Barcode and Fmd columns.
                    int barcodeIdx = csv.GetFieldIndex("Barcode");
                    int fmdIdx = csv.GetFieldIndex("Fmd");

                    int csvIdx = -1;
                    string searchValue = string.Empty;
                    // The barcode wins when both are given; fingerprint data is used only when the
                    // barcode is blank.
                    if (!String.IsNullOrWhiteSpace(barcode))
                    {
                        csvIdx = barcodeIdx;
                        searchValue = barcode;
                    }
                    else if (!String.IsNullOrWhiteSpace(regFmd))
                    {
                        csvIdx = fmdIdx;
                        searchValue = regFmd;
                    }

                    if (0 <= csvIdx) // Search for the first matching record
                    {
                        while (csv.ReadNextRecord())
                        {
                            // Compared as an exact, case-sensitive string, without trimming.
                            if (csv[csvIdx] == searchValue)
                            {
                                AddDataRowToTableFromCsvReader(dataTable, csv);
                                break;
                            }
                        }
                    }
                    else  // No search value, grab all the data from the file
                    {
                        while (csv.ReadNextRecord())
                        {
                            AddDataRowToTableFromCsvReader(dataTable, csv);
                        }
                    }
                }
            }
            catch (System.Exception exception)
            {
                logService.Error("[Method : GetDataTableFromCsv]         [Exception " + exception.Message + "]         [ StackTrace " + exception.StackTrace + "]");
                if (dataTable != null)
                {
                    dataTable.Clear();
                    dataTable.Dispose();
                    dataTable = null;
                }
            }
            return dataTable;
        }

        /// <summary>
        /// Returns a table with the cache's schema holding at most one row: the first one whose
        /// Barcode equals barcode or, when barcode is empty, whose Fmd equals regFmd. A null input
        /// gives null, and an empty input or no match gives an empty table.
        /// </summary>
        public static DataTable GetTableOfMatchingMember(DataTable dt, string barcode, string regFmd)
        {
            // Check to see if the barcode is matching to a member.
            DataTable newDT = dt != null ? dt.Clone() : null;
            if (dt != null && dt.Rows.Count > 0)
            {
                if (!string.IsNullOrEmpty(barcode))
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        // Exact, case-sensitive match; the loop stops at the first hit, so a
                        // duplicate barcode further down is never seen.
                        if (barcode == row["Barcode"].ToString())
                        {
                            newDT.ImportRow(row);
                            break;
                        }
                    }
                }
                else if (!string.IsNullOrEmpty(regFmd))
                {
                    foreach (DataRow row in dt.Rows)
                    {

                        // Compares the whole Fmd text, so a match needs the exact stored string.
                        if (regFmd == row["Fmd"].ToString())
                        {
                            // Copying the values through ItemArray, like ImportRow above, gives a
                            // row owned by the new table, so the cached row is left untouched.
                            newDT.Rows.Add(row.ItemArray);
                            break;
                        }
                    }
                }
            }
            return newDT;
        }


        /// <summary>
        /// Opens the door, keeps it open for the configured number of seconds, then closes it, all
        /// on the calling thread, which is blocked for that time. If the port can't be opened, the
        /// exception stops the call before the wait and the close command is never sent.
        /// </summary>
        public static void OpenAndCloseDoor()
        {
            // Read Value . From Value
            string reader_com_port = RegistryHelper.ReadRegKey(RegistryHelper.RegKey.DoorAccessComPort);

            // No port configured means there is no door hardware, so this returns without doing
            // anything.
            if (string.IsNullOrWhiteSpace(reader_com_port))
            {// Can't do any work.
                return;
            }

            string reader_com_delay_text = RegistryHelper.ReadRegKey(RegistryHelper.RegKey.DoorAccessOpenSeconds);
            int reader_com_delay = -1;
            // A missing or non-numeric value falls back to 3, which means a 3000 ms pause.
            if (!Int32.TryParse(reader_com_delay_text, out reader_com_delay))
            {// Bad Value, Use default
                reader_com_delay = 3;
            }

            // The delay in seconds is turned into milliseconds below; for example "5" gives a 5000
            // ms wait before the close command.
            OpenDoor(reader_com_port);
            // Wait for comm
            System.Threading.Thread.Sleep(reader_com_delay * 1000);// Sleep in MS
            CloseDoor(reader_com_port);
        }

        /// <summary>
        /// Sends the reader's open command string, which ends in CR LF, through a separate port
        /// session.
        /// </summary>
        private static void OpenDoor(string strComPort)
        {
            CommunicateWithReader("n1\r\n", strComPort);
        }

        /// <summary>
        /// Sends the close command string through its own port session, so it does not depend on
        /// the port used by OpenDoor.
        /// </summary>
        private static void CloseDoor(string strComPort)
        {
            CommunicateWithReader("f1\r\n", strComPort);
        }


        /// <summary>
        /// Communicates with the reader via serial port
        /// </summary>
        /// <param name="strCommand">command to be sent</param>
        private static void CommunicateWithReader(string strCommand, string strComPort)
        {
            // Each command opens the port, writes and disposes it, so the port is held only for
            // one write. An exception propagates to the caller because there is no catch here.
            SerialPort comPort = null;
            try
            {
                comPort = new System.IO.Ports.SerialPort();
                if (comPort.IsOpen)
                    comPort.Close();

                // 9600 baud, 8 data bits, no parity and 1 stop bit; the command text is sent as
                // ASCII.
                comPort.BaudRate = 9600;
                comPort.DataBits = 8;
                comPort.Parity = System.IO.Ports.Parity.None;
                comPort.StopBits = System.IO.Ports.StopBits.One;
                comPort.NewLine = "\r\n";
                comPort.Encoding = System.Text.Encoding.ASCII;
                comPort.PortName = strComPort;
                // Open throws if the port name does not exist or another process holds the port.
                comPort.Open();

                comPort.Write(strCommand);
            }
            finally
            {
                // Disposing the port also closes it, freeing it for the next command.
                if (comPort != null)
                {
                    comPort.Dispose();
                }
            }
        } // End Serial Port Methods. 
    }
}
