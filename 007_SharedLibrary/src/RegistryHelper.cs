/*
 * Reads and writes this app's string settings as values under one HKLM key, and watches them for
 * changes through WMI. Every access goes through the 32-bit registry view, so on 64-bit Windows
 * the values live under WOW6432Node. That is why the watcher queries Setting.RegistryWatcherPath
 * rather than Setting.RegistryPath. Failures are logged and never rethrown, and the two token
 * values are masked in the log.
 */
using Microsoft.Win32;
using SharedLibrary.Log4Net;
using System;
using System.Management;

namespace SharedLibrary
{
    public static class RegistryHelper
    {
        public static ILogService logService = new FileLogService(typeof(RegistryHelper));

        /// <summary>
        /// Each member's name is used as a registry value name. ReadRegKey asks for it upper-cased,
        /// while WriteRegKey and RegistryWatcher use it as written. Registry value names are
        /// case-insensitive, so a read and a write still reach the same value.
        /// </summary>
        public enum RegKey
        {
            ID,
            ClubName,
            ClubNum,
            DoorAccessEnabled,
            DoorAccessComPort,
            DoorAccessOpenSeconds,
            BarcodeScanner,
            CashDrawer,
            CreditCardSwiper,
            FacilityID,
            FacilityCode,
            FacilityKey,
            IP,
            Port,
            VendorID,
            ProductID,
            Version,
            PreviousVersion,
            ClubCashDrawerID,
            CashDrawerName,
            ReceiptPrinter,
            ReceiptCopies,
            ReceiptFooter,
            FingerPrint,
            FingerPrintReader,
            FingerPrintEnrollingDT,
            ThermalPrinter,
            InstanceName,
            Mode,
            CCType,
            MultipleCreditCardReader,
            User,
            SecretKey,
            RToken,
            IsRefresh,
            LastOfflineSync,
            FailedSyncCount,
            pv,
            InitiateCCReadDT,
            LocalPort,
            WCFURL,
            Debug,
            SignaturePad,
            SignaturePadControl,
            SignaturePadDots,
            SignaturePadSigningData
        }

        /// <summary>
        /// Forcing the Registry32 view makes 32-bit and 64-bit processes share the same WOW6432Node
        /// location on 64-bit Windows.
        /// </summary>
        public static RegistryKey GetLocalMachineRK()
        {
            return RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
        }

        private static string LoggableValue(RegKey regKey, string value)
        {
            // Masks SecretKey and RToken so the info lines in ReadRegKey and WriteRegKey don't log
            // the tokens, while every other value is logged as it is.
            return regKey == RegKey.SecretKey || regKey == RegKey.RToken ? "****" : value;
        }

        /// <summary>
        /// Returns null when the key is missing, when the value is absent, or on any exception,
        /// including a value that isn't a string, so callers can't tell these cases apart. A null
        /// or empty regPath falls back to Setting.RegistryPath.
        /// </summary>
        public static string ReadRegKey(RegKey regKey, string regPath = null)
        {
            try
            {
                RegistryKey localMachine = GetLocalMachineRK();
                string resolvedRegPath = string.IsNullOrEmpty(regPath) ? Setting.RegistryPath : regPath;
                using (RegistryKey registryKey = localMachine.OpenSubKey(resolvedRegPath))
                {
                    if (registryKey == null)
                    {
                        logService.Info("[Method : ReadRegKey]         [" + regKey.ToString().ToUpper() + " is null]");
                        return null;
                    }
                    var value = (string)registryKey.GetValue(regKey.ToString().ToUpper());
                    logService.Info("[Method : ReadRegKey]         [" + regKey.ToString().ToUpper() + " : " + LoggableValue(regKey, value) + "]");
                    return value;
                }
            }
            catch (Exception ex)
            {
                logService.Error("[Method : ReadRegKey]         [Exception " + ex.Message + "]         [ StackTrace " + ex.StackTrace + "]");
                return null;
            }
        }

        /// <summary>
        /// Always targets Setting.RegistryPath. If that key is missing, a subkey named after regKey
        /// is created beneath it and the value is written there instead. Errors are only logged, so
        /// the caller gets no signal that a write failed, and only this create branch logs the
        /// value.
        /// </summary>
        public static void WriteRegKey(RegKey regKey, string strValue)
        {
            try
            {
                RegistryKey localMachine = GetLocalMachineRK();
                using (RegistryKey registryKey = localMachine.OpenSubKey(Setting.RegistryPath, true))
                {
                    if (registryKey != null)
                    {
                        registryKey.SetValue(regKey.ToString(), strValue);
                    }
                    else
                    {
                        using (RegistryKey registryKey1 = localMachine.CreateSubKey(string.Format("{0}\\{1}", Setting.RegistryPath, regKey), true))
                        {
                            if (registryKey1 != null)
                            {
                                try
                                {
                                    logService.Info("[Method : WriteRegKey]         [" + regKey.ToString().ToUpper() + " : " + LoggableValue(regKey, strValue) + "]");
                                    registryKey1.SetValue(regKey.ToString(), strValue);
                                }
                                catch { }
                            }
                            else
                            {
                                throw new Exception("Unable to write registry keys");
                            }
                        }
                    };
                }
            }
            catch (Exception ex)
            {
                logService.Error("[Method : WriteRegKey]         [Exception " + ex.Message + "]         [ StackTrace " + ex.StackTrace + "]");
            }
        }

        /// <summary>
        /// Watches the HKLM/Registry for the key value change for the specified RegKey enum value
        /// </summary>
        /// <param name="isStarted">bool</param>
        /// <param name="key">RegKey</param>
        /// <param name="callback">System.Action</param>
        /// <param name="execCallbackOnInitialReg">bool</param>
        public static void RegistryWatcher(ref bool isStarted, RegKey key, Action callback, bool execCallbackOnInitialReg = true)
        {
            // isStarted turns true before the query is even built, so the caller's flag reads true
            // even if creating or starting the watcher throws.
            logService.Info(($"RegistryWatcher {key.ToString()} Starting"));
            isStarted = true;
            // WQL string literals treat a backslash as an escape, so each backslash in the path is
            // doubled.
            var query =
                $@"SELECT *
               FROM RegistryValueChangeEvent 
               WHERE 
                  Hive='HKEY_LOCAL_MACHINE' AND 
                  KeyPath='{ Setting.RegistryWatcherPath.Replace("\\","\\\\")}' AND 
                  ValueName='{key.ToString()}'";
            WqlEventQuery wqlQuery = new WqlEventQuery(query);
            // No reference to the watcher is kept, and nothing here ever stops it.
            ManagementEventWatcher registryWatcher = new ManagementEventWatcher(wqlQuery);
            registryWatcher.EventArrived += (sender, args) => callback();
            // The optional first call runs synchronously, before Start, so the callback sees the
            // current value once. Later calls come from WMI after each change.
            if (execCallbackOnInitialReg) callback();
            registryWatcher.Start();
        }

        /// <summary>
        /// Prints the name and value of every property of a received WMI event to the console.
        /// </summary>
        private static void registryEventHandler(object sender, EventArrivedEventArgs e)
        {
            Console.WriteLine("Received an event:");
            foreach (var p in e.NewEvent.Properties)
            {

                Console.WriteLine(p.Name + ":" + p.Value.ToString());
            }
            Console.WriteLine();
        }
    }
}
