/*
 * Reads and writes the application's string settings as named values under Setting.RegistryPath in
 * the 32-bit HKLM view. Each setting is addressed by a RegKey member whose name is also the
 * registry value name. Reads and writes log through a shared file logger and mask secret values.
 * Failures are logged and turned into a null result or a silent return. RegistryWatcher uses WMI
 * value-change events to call back whenever one of these values changes.
 */
using System;
using SharedLibrary.Log4Net;
using Microsoft.Win32;
using System.Management;

namespace SharedLibrary
{
    public static class RegistryHelper
    {
        /// <summary>
        /// A public static logger, shared by every call in this class.
        /// </summary>
        public static ILogService logService = new FileLogService(typeof(RegistryHelper));

        /// <summary>
        /// Each member's ToString() is the stored value name, so renaming a member changes which
        /// registry value it reads and writes.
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
            SignaturePadSigningData,
            IGo360Folder
        }

        public static RegistryKey GetLocalMachineRK()
        {
            // Forcing Registry32 makes 32-bit and 64-bit callers see the same key; on a 64-bit OS
            // that key sits under WOW6432Node, which RegistryWatcherPath targets.
            return RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
        }

        private static string LogValue(RegKey regKey, string value)
        {
            // SecretKey and RToken are logged as "****"; every other value is logged in full.
            return regKey == RegKey.SecretKey || regKey == RegKey.RToken ? "****" : value;
        }

        /// <summary>
        /// regPath replaces the default settings path for this read only. A missing key or value
        /// gives null, and a value that is not a string fails the cast and also gives null through
        /// the catch.
        /// </summary>
        public static string ReadRegKey(RegKey regKey, string regPath = null)
        {
            try
            {
                RegistryKey hklm = GetLocalMachineRK();
                string location = string.IsNullOrEmpty(regPath) ? Setting.RegistryPath : regPath;
                using (RegistryKey key = hklm.OpenSubKey(location))
                {
                    if (key != null)
                    {
                        // The enum's own spelling (what WriteRegKey writes) first, else the name in any case.
                        string[] names = key.GetValueNames();
                        // An exact name match wins. Otherwise a case-insensitive match is tried:
                        // for Version, a stored "VERSION" is found. If neither exists, the
                        // upper-case enum name is looked up.
                        string name = Array.IndexOf(names, regKey.ToString()) >= 0 ? regKey.ToString() : Array.Find(names, n => string.Equals(n, regKey.ToString(), StringComparison.OrdinalIgnoreCase));
                        string res = (string)key.GetValue(name ?? regKey.ToString().ToUpper());
                        logService.Info("[Method : ReadRegKey]         [" + regKey.ToString().ToUpper() + " : " + LogValue(regKey, res) + "]");
                        return res;
                    }
                    else
                    {
                        logService.Info("[Method : ReadRegKey]         [" + regKey.ToString().ToUpper() + " is null]");
                        return null;
                    }
                }
            }
            catch (Exception ex)
            {
                logService.Error("[Method : ReadRegKey]         [Exception " + ex.Message + "]         [ StackTrace " + ex.StackTrace + "]");
                return null;
            }

        }

        /// <summary>
        /// Always writes under Setting.RegistryPath and creates the key if it is missing. Errors
        /// are logged and not thrown, so a caller cannot tell whether the write happened.
        /// </summary>
        public static void WriteRegKey(RegKey regKey, string strValue)
        {
            try
            {
                RegistryKey hklm = GetLocalMachineRK();
                using (RegistryKey key = hklm.OpenSubKey(Setting.RegistryPath, true))
                {
                    if (key != null)
                    {
                        key.SetValue(regKey.ToString(), strValue);
                    }
                    else
                    {
                        using (RegistryKey regkeybrand = hklm.CreateSubKey(Setting.RegistryPath, true))
                        {
                            if (regkeybrand != null)
                            {
                                try
                                {
                                    logService.Info("[Method : WriteRegKey]         [" + regKey.ToString().ToUpper() + " : " + LogValue(regKey, strValue) + "]");
                                    regkeybrand.SetValue(regKey.ToString(), strValue);
                                }
                                catch (Exception ex)
                                {
                                    logService.Error("[Method : WriteRegKey]         [Exception " + ex.Message + "]         [ StackTrace " + ex.StackTrace + "]");
                                }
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
                logService.Error("[Method : WriteRegKey]         [Exception " + ex.Message + "]         [ StackTrace " + ex.StackTrace + "]");
            }
        }

        /// <summary>
        /// isStarted is set before the watcher starts, so a caller's flag reads true even if query
        /// setup fails. The WQL query needs the key path with doubled backslashes. The callback
        /// runs once on the caller's thread when execCallbackOnInitialReg is true, and after that
        /// from WMI event delivery whenever this one value changes.
        /// </summary>
        public static void RegistryWatcher(ref bool isStarted, RegKey key, Action callback, bool execCallbackOnInitialReg = true)
        {
            logService.Info(string.Format("RegistryWatcher {0} Starting", key));
            isStarted = true;

            var query = new WqlEventQuery(string.Format(
                "SELECT * FROM RegistryValueChangeEvent WHERE Hive='HKEY_LOCAL_MACHINE' AND KeyPath='{0}'" +
                                      " AND ValueName='{1}'",
                Setting.RegistryWatcherPath.Replace(@"\", @"\\"), key.ToString()));

            var watcher = new ManagementEventWatcher(query);
            watcher.EventArrived += new EventArrivedEventHandler((object sender, EventArrivedEventArgs args) =>
               {
                   callback();
               });

            if (execCallbackOnInitialReg)
                callback();

            watcher.Start();
        }

        private static void registryEventHandler(object sender, EventArrivedEventArgs e)
        {

            Console.WriteLine("Received an event:");

            foreach (var prop in e.NewEvent.Properties)
            {
                Console.WriteLine(prop.Name + ":" + prop.Value.ToString());
            }

            Console.WriteLine();
        }

    }
}
