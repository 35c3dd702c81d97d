/*
 * Runs as a Windows service, or from a console, that asks a back-end client whether multiple
 * credit card readers are allowed and stores the answer in the registry, then keeps a local
 * permission file current. OnStart builds an AuthRequest from the registry club number and the
 * decrypted secret key, and writes the reply under Setting.RegistryPath. If that call fails, it
 * writes false instead. A timer calls CallUserPermissionAccess 20 seconds after start and then
 * every minute, and each run rewrites the permission file with encrypted employee fields. The
 * public IsCallUserPermissionAccess flag is shared by both paths.
 */
using SharedLibrary;
using SharedLibrary.Log4Net;
using System;
using System.IO;
using System.ServiceProcess;
using System.Configuration;
using System.Diagnostics;
using System.Security.Principal;
using System.Threading;
using SharedLibrary.BackEndService;
using System.Net;
using Microsoft.Win32;

namespace CashDrawerService
{
    public partial class CashDrawer : ServiceBase
    {
        /// <summary>
        /// True while a permission refresh runs. A tick that finds it set returns at once, and
        /// OnStart skips reading the club number while it is set, so the request goes out with an
        /// empty ClubNumber.
        /// </summary>
        public bool IsCallUserPermissionAccess = false;
        /// <summary>
        /// Runs the service in an interactive console: OnStart runs, the process waits for a line
        /// of input, then OnStop runs.
        /// </summary>
        public void RunAsConsole(string[] args)
        {
            OnStart(args);
            Console.ReadLine();
            OnStop();
        }
        /// <summary>
        /// Set in OnStart; drives the periodic permission refresh.
        /// </summary>
        Timer ServiceTimerCallUserPermissionAccess = null;
        /// <summary>
        /// Registry value name under Setting.RegistryPath that OnStart writes, either from the
        /// back-end reply or as the fallback.
        /// </summary>
        private static readonly string RegKeyMultipleReaders = "MultipleCreditCardReader";
        ILogService logService = new FileLogService(typeof(CashDrawer));

        /// <summary>
        /// Any exception from InitializeComponent is swallowed, so construction succeeds even if
        /// ServiceName is never set.
        /// </summary>
        public CashDrawer()
        {
            try
            {
                InitializeComponent();
            }
            catch
            {
                // Not throwing exception intentionally on this class.
            }
        }

        protected override void OnStart(string[] args)
        {

            // The timer is created before the try block, so the permission refresh is scheduled
            // even when the reader lookup below fails. The first tick comes after 20 seconds, then
            // one every minute.
            var timerDelegate = new TimerCallback(CallUserPermissionAccess);
            TimeSpan dueTime = new TimeSpan(0, 0, 20);
            TimeSpan period = new TimeSpan(0, 1, 0);
            ServiceTimerCallUserPermissionAccess = new Timer(timerDelegate, null, dueTime, period);
            try
            {
                // Adds TLS 1.2 to the enabled protocols with a bitwise OR, keeping any protocols
                // already enabled.
                ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
                using (var client = CommonFunctionsWCF.GetCashDrawerEndPoint())
                {
                    string ClubNumber = string.Empty;
                    if (!IsCallUserPermissionAccess)
                    {
                        // A missing key leaves ClubNumber empty, and the request is still sent.
                        using (RegistryKey localKey = SharedLibrary.RegistryHelper.GetLocalMachineRK().OpenSubKey(SharedLibrary.Setting.RegistryPath))
                        {
                            if (localKey != null)
                            {
                                ClubNumber = (string)localKey.GetValue(("ClubNum").ToUpper());
                            }
                        }
                    }
                    AuthRequest authRequest = new AuthRequest
                    {
                        ClubNumber = ClubNumber,
                        SecretKey = SharedLibrary.CommonFunctions.DecryptQueryString(SharedLibrary.RegistryHelper.ReadRegKey(SharedLibrary.RegistryHelper.RegKey.SecretKey, null), false)
                    };


                    // An exception here, or while building the request or client, skips the inner
                    // try and reaches the outer catch, which applies the fallback registry value.
                    UtilitySettingResponse readerResponse = client.GetMultipleCreditCardReader(authRequest);
                    try
                    {

                        // Opens the key for writing, or creates it with CreateSubKey if it is
                        // absent. If neither gives a key, the thrown exception is only logged by
                        // the catch below, and the fallback value is not written.
                        RegistryKey key = SharedLibrary.RegistryHelper.GetLocalMachineRK();
                        using (RegistryKey rkeyControl = key.OpenSubKey(SharedLibrary.Setting.RegistryPath, true))
                        {
                            if (rkeyControl != null)
                            {
                                rkeyControl.SetValue(RegKeyMultipleReaders, readerResponse.MultipleCreditCardReader);
                            }
                            else
                            {
                                using (RegistryKey newKey = key.CreateSubKey(SharedLibrary.Setting.RegistryPath, true))
                                {
                                    if (newKey != null)
                                    {
                                        newKey.SetValue(RegKeyMultipleReaders, readerResponse.MultipleCreditCardReader);
                                    }
                                    else
                                    {
                                        throw new Exception("Unable to write registry keys");
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        logService.Error("[Method : OnStart - GetMultipleCreditCardReader]         [Exception " + ex.Message + "]         [ StackTrace " + ex.StackTrace + "]");
                    }
                }
            }
            catch (Exception e)
            {
                // Fallback for any failure before or during the back-end call. An existing value
                // is kept only if it reads true in any letter case, such as True. A missing value,
                // or anything else such as False, is replaced with false. A missing registry path
                // is left untouched.
                logService.Error("[Method : OnStart]         [Exception " + e.Message + "]         [ StackTrace " + e.StackTrace + "]");
                try
                {
                    using (var key = SharedLibrary.RegistryHelper.GetLocalMachineRK().OpenSubKey(SharedLibrary.Setting.RegistryPath, true))
                    {
                        if (key != null)
                        {
                            var value = (string)key.GetValue(RegKeyMultipleReaders);
                            if (value == null || value.ToLower() != "true")
                            {
                                key.SetValue(RegKeyMultipleReaders, false);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    logService.Error("[Method : OnStart]         [Exception " + ex.Message + "]         [ StackTrace " + ex.StackTrace + "]");
                }
            }
        }

        /// <summary>
        /// Timer callback that fetches every employee's permission entry and rewrites the
        /// permission file. Errors are logged, and the next tick tries again.
        /// </summary>
        private void CallUserPermissionAccess(object state)
        {
            // Skips this tick while a previous refresh is still running, so two runs do not write
            // the temp file at once.
            if (IsCallUserPermissionAccess)
                return;
            IsCallUserPermissionAccess = true;
            try
            {
                string ClubNumber = string.Empty;
                using (RegistryKey localKey = SharedLibrary.RegistryHelper.GetLocalMachineRK().OpenSubKey(SharedLibrary.Setting.RegistryPath))
                {
                    if (localKey != null)
                    {
                        ClubNumber = (string)localKey.GetValue(("ClubNum").ToUpper());
                    }
                }
                ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
                using (var client = CommonFunctionsWCF.GetCashDrawerEndPoint())
                {
                    AuthRequest authRequest = new AuthRequest
                    {
                        ClubNumber = ClubNumber,
                        SecretKey = SharedLibrary.CommonFunctions.DecryptQueryString(SharedLibrary.RegistryHelper.ReadRegKey(SharedLibrary.RegistryHelper.RegKey.SecretKey, null), false)
                    };


                    EmployeesResponse emp = client.GetAllUserPermissionRequest(authRequest);

                    string targetPath = SharedLibrary.Setting.ExeShortcutPath;
                    string targetFilePath = SharedLibrary.Setting.CashDrawerPermissionFilePath;
                    // Makes sure ExeShortcutPath exists as a directory; CreateDirectory also
                    // creates any missing parent folders.
                    if (Directory.Exists(targetPath))
                    {
                        Console.WriteLine("That path exists already.");
                    }
                    else
                    {
                        // Try to create the directory.
                        Directory.CreateDirectory(targetPath);
                    }
                    // The list is built in a side file and only then swapped in, so a failed fetch
                    // or write leaves the previous target file intact. WriteAllText first creates
                    // or empties the temp file.
                    string tempFilePath = targetFilePath + ".tmp";
                    File.WriteAllText(tempFilePath, string.Empty);
                    // Each employee becomes one line of four separately encrypted fields joined by
                    // commas, in the order EmployeeID, PermissionID, UserFirstName, UserLastName.
                    // For example, three employees give three lines.
                    for (int i = 0; i < emp.Employees.Length; i++)
                    {
                        using (StreamWriter tw = File.AppendText(tempFilePath))
                        {
                            tw.WriteLine(SharedLibrary.CommonFunctions.EncryptQueryString(Convert.ToString(emp.Employees[i].EmployeeID)) + "," + SharedLibrary.CommonFunctions.EncryptQueryString(Convert.ToString(emp.Employees[i].PermissionID)) + "," + SharedLibrary.CommonFunctions.EncryptQueryString(Convert.ToString(emp.Employees[i].UserFirstName)) + "," + SharedLibrary.CommonFunctions.EncryptQueryString(Convert.ToString(emp.Employees[i].UserLastName)));
                        }
                    }
                    // File.Delete does not throw when the target is missing, so the first run
                    // still works. File.Move fails if the target exists, which is why the delete
                    // comes first.
                    File.Delete(targetFilePath);
                    File.Move(tempFilePath, targetFilePath);
                }
            }
            catch (Exception ex)
            {
                logService.Error("[Method : CallUserPermissionAccess]         [Exception " + ex.Message + "]         [ StackTrace " + ex.StackTrace + "]");
            }
            // Cleared after the catch, so a failed run does not block later ticks.
            IsCallUserPermissionAccess = false;
        }
    }
}
