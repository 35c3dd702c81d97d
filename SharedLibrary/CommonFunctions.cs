/*
 * Static helpers shared by the installer, services and desktop application. They cover DES
 * query-string encryption, service URL and machine IP lookup through RegistryHelper, hidden
 * process and command execution, shortcut creation and deletion for three fixed targets, IIS site
 * removal, a sign-in check, and bringing the utility window to the front. Paths come from Setting.
 * Most methods catch exceptions and return quietly, so callers cannot tell success from failure.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Security.Cryptography;
using System.Configuration;
using System.Security.AccessControl;
using Microsoft.Web.Administration;
using SharedLibrary.Log4Net;

namespace SharedLibrary
{
    public static class CommonFunctions
    {
        // DES key and IV used for the query string encryption.
        private static byte[] bytes = Encoding.ASCII.GetBytes("PLACEHLD");

        /// <summary>
        /// Win32 call used by LaunchOrBringToFront to activate an already running window.
        /// </summary>
        [DllImport("User32.dll")]
        static extern Boolean SetForegroundWindow(IntPtr handle);

        /// <summary>
        /// Same result as string.IsNullOrEmpty: null or length zero gives true, and a
        /// whitespace-only string counts as non-empty.
        /// </summary>
        public static bool IsNullOrEmpty(string str)
        {
            if (str == null || str.Length == 0)
                return true;
            return false;
        }

        /// <summary>
        /// Data is URI-escaped, DES-encrypted through the stream chain and then Base64-encoded. For
        /// example, a 5-character value pads to one 8-byte block, which gives 12 Base64 characters
        /// with one "=".
        /// </summary>
        public static string EncryptQueryString(string originalvalue)
        {
            originalvalue = Uri.EscapeDataString(originalvalue);
            DESCryptoServiceProvider des = new DESCryptoServiceProvider();
            MemoryStream ms = new MemoryStream();
            CryptoStream cs = new CryptoStream(ms, des.CreateEncryptor(bytes, bytes), CryptoStreamMode.Write);
            StreamWriter sw = new StreamWriter(cs);
            sw.Write(originalvalue);
            sw.Flush();
            cs.FlushFinalBlock();
            sw.Flush();
            // GetBuffer can be longer than the written data, so only ms.Length bytes are encoded.
            return Convert.ToBase64String(ms.GetBuffer(), 0, (int)ms.Length);

        }

        /// <summary>
        /// Reverses EncryptQueryString: the outer escaping is removed, then Base64 decoding, DES
        /// decryption and the inner unescape follow. Null, empty or "0" input gives an empty
        /// string, as does any input that fails both attempts.
        /// </summary>
        public static string DecryptQueryString(string cryptedvalue, bool isFmd = false)
        {
            if (string.IsNullOrEmpty(cryptedvalue) || cryptedvalue == "0")
                return string.Empty;
            DESCryptoServiceProvider des = new DESCryptoServiceProvider();

            try
            {
                cryptedvalue = Uri.UnescapeDataString(cryptedvalue);
                return Uri.UnescapeDataString(new StreamReader(new CryptoStream(new MemoryStream(Convert.FromBase64String(cryptedvalue)), des.CreateDecryptor(bytes, bytes), CryptoStreamMode.Read)).ReadToEnd());
            }
            catch (Exception ex)
            {
                try
                {
                    // The retry adds one "=" so that a Base64 string which lost its final pad
                    // character still decodes; any other failure returns empty.
                    return Uri.UnescapeDataString(new StreamReader(new CryptoStream(new MemoryStream(Convert.FromBase64String(cryptedvalue + "=")), des.CreateDecryptor(bytes, bytes), CryptoStreamMode.Read)).ReadToEnd());
                }
                catch (Exception ex1)
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// With Mode set exactly to "Local", the stored WCFURL is returned verbatim, and it may be
        /// null. Otherwise the instance name is trimmed and placed into the host template; a blank
        /// name falls back to the default, so " abc " becomes "abc".
        /// </summary>
        public static string Get360UtilityWCFURL()
        {
            string sURLWebservice = "https://{0}.syvaria.example/Utility/scanner.svc";
            string mode = RegistryHelper.ReadRegKey(RegistryHelper.RegKey.Mode);

            if (!string.IsNullOrWhiteSpace(mode) && mode == "Local")
            {
                return RegistryHelper.ReadRegKey(RegistryHelper.RegKey.WCFURL);
            }
            
            string instanceName = RegistryHelper.ReadRegKey(RegistryHelper.RegKey.InstanceName);
            if (string.IsNullOrWhiteSpace(instanceName))
            {
                instanceName = "igo360";
            }

            sURLWebservice = string.Format(sURLWebservice, instanceName.Trim());

            return sURLWebservice;
        }

        /// <summary>
        /// The IP is cached in the registry: an empty value triggers a DNS lookup of this host, and
        /// the first IPv4 address, or the first address of any family, is saved so later calls only
        /// read the registry.
        /// </summary>
        public static string GetMachineIP()
        {
            if (IsNullOrEmpty(RegistryHelper.ReadRegKey(RegistryHelper.RegKey.IP)))
            {
                var host = Dns.GetHostEntry(Dns.GetHostName());
                var ip = (Array.Find(host.AddressList, a => a.AddressFamily == AddressFamily.InterNetwork) ?? host.AddressList[0]).ToString();
                RegistryHelper.WriteRegKey(RegistryHelper.RegKey.IP, ip);
                return ip;
            }

            else
            {
                return RegistryHelper.ReadRegKey(RegistryHelper.RegKey.IP);
            }
        }
        /// <summary>
        /// FileName is appended straight onto ExeShortcutPath, which already ends in a separator,
        /// and quoted so that spaces work; the call blocks until the process exits, and all errors
        /// are ignored.
        /// </summary>
        public static void ExecuteBatFile(string FileName)
        {
            try
            {
                string path = Setting.ExeShortcutPath;
                ProcessStartInfo startInfo = new ProcessStartInfo("\"" + (path + FileName) + "\"")
                {
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    WindowStyle = ProcessWindowStyle.Hidden
                };
                Process proc = Process.Start(startInfo);

                proc.WaitForExit();
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Create shortcut for desktop and startmenu
        /// </summary>
        /// <param name="linkName"></param>
        /// <param name="ExeShortcutPath"></param>
        /// <param name="Type">D - Desktop, S - Startmenu, SU - Startup</param>
        public static void CreateShortcutExe(string linkName, string ExeShortcutPath, string Type)
        {
            // Type selects the target. "D" makes one desktop link, "S" makes two Start Menu links
            // in a subfolder created on demand, "SU" makes one Startup link, and any other value
            // does nothing. All targets are all-users folders, and each link points into
            // ExeShortcutPath.
            try
            {
                if (Type == "D")
                {
                    string linkSourceLocation = ExeShortcutPath + "\\BarcodeScannerWPF.exe";

                    Types.Shortcut.Create(Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory),
                        "iGo360 Barcode Scanner.lnk"),
                        linkSourceLocation, null, null,
                        "iGo360 Barcode Scanner & Utility Application", null, null);
                }
                else if (Type == "S")
                {
                    // Menu app shortcut
                    string linkSourceLocation = ExeShortcutPath + "\\BarcodeScannerWPF.exe";
                    string startupFolder = Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.CommonStartMenu), "Programs", "IGO360");
                    if (!Directory.Exists(startupFolder))
                        Directory.CreateDirectory(startupFolder);
                    Types.Shortcut.Create(
                        Path.Combine(startupFolder, "iGo360 Barcode Scanner.lnk"),
                        linkSourceLocation, null, null,
                        "iGo360 Barcode Scanner & Utility Application", null, null);

                    // Utility shortcut
                    linkSourceLocation = ExeShortcutPath + "\\elbeVio.exe";
                    startupFolder = Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.CommonStartMenu), "Programs", "IGO360");
                    if (!Directory.Exists(startupFolder))
                        Directory.CreateDirectory(startupFolder);
                    Types.Shortcut.Create(
                        Path.Combine(startupFolder, "iGo360 Utility.lnk"),
                        linkSourceLocation, null, null,
                        "iGo360 Utility Application", null, null);
                }
                else if (Type == "SU")
                {
                    // Startup shortcut — CommonStartup target
                    string linkSourceLocation = ExeShortcutPath + "\\BarcodeScannerWPF.exe";
                    Types.Shortcut.Create(
                        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonStartup),
                                     "iGo360 Barcode Scanner.lnk"),
                        linkSourceLocation, null, null,
                        "iGo360 Barcode Scanner & Utility Application", null, null);
                }
            }
            catch (Exception ex)
            {
                // Non-fatal — shortcuts are nice-to-have, not install-blockers
            }
        }
        /// <summary>
        /// Setting BarcoScanner to HKLM Run so that it runs at Windows sign in
        /// </summary>
        public static void SetStartup()
        {
            // Adding registry entry in HKLM Run folder. Running as window service as Windows Service does not get sufficient time to load BarcodeScanner at startup.
            using (var key = RegistryHelper.GetLocalMachineRK().OpenSubKey
                (@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true))
            {
                // The quoted executable path is stored under the value name that RunAfterUninstall
                // deletes; because the key is opened through the 32-bit view, the entry lands in
                // that view's Run key.
                key.SetValue("iGo360 Barcode Scanner", "\"" + Setting.ExeShortcutPath + "BarcodeScannerWPF.exe" + "\"");
            }
        }
        /// <summary>
        /// Delete shortcut for desktop and startmenu
        /// </summary>
        /// <param name="linkName"></param>
        /// <param name="ExeShortcutPath"></param>
        /// <param name="Type">D - Desktop, S - Startmenu, SU - Startup</param>
        public static void DeleteShortcutExe(string linkName, string ExeShortcutPath, string Type)
        {
            // Deletes the same link files that CreateShortcutExe makes for each Type. File.Delete
            // does nothing when the file is absent, and the catch covers folders that no longer
            // exist, so repeated uninstalls are harmless.
            try
            {
                if (Type == "D")
                {
                    File.Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory), "iGo360 Barcode Scanner" + ".lnk"));
                }
                else if (Type == "S")
                {
                    File.Delete(Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonStartMenu), "Programs", "iGo360"), "iGo360 Barcode Scanner" + ".lnk"));

                    File.Delete(Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonStartMenu), "Programs", "iGo360"), "iGo360 Utility" + ".lnk"));
                }
                else if(Type == "SU")
                {
                    // Startup shortcut — CommonStartup, matching where CreateShortcutExe placed it
                    File.Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonStartup), "iGo360 Barcode Scanner" + ".lnk"));
                }
            }
            catch (Exception ex)
            {
            }

        }

        /// <summary>
        /// Removes the site and its application pool, which are looked up by the same name. Nothing
        /// is written until CommitChanges, so an exception before it leaves the IIS configuration
        /// unchanged.
        /// </summary>
        public static void RemoveWebsiteinIIS(string websitename)
        {
            if (IsWebsiteExists(websitename))
            {
                try
                {
                    using (ServerManager serverManager = new ServerManager())
                    {
                        var site = serverManager.Sites[websitename];
                        serverManager.Sites.Remove(site);
                        var appPool = serverManager.ApplicationPools[websitename];
                        serverManager.ApplicationPools.Remove(appPool);
                        serverManager.CommitChanges();
                    }
                }
                catch (Exception)
                {

                }
            }
        }

        /// <summary>
        /// Exact, case-sensitive comparison against every site name, using a separate ServerManager
        /// instance.
        /// </summary>
        public static bool IsWebsiteExists(string strWebsitename)
        {
            bool websiteExists = false;
            using (ServerManager serverManager = new ServerManager())
            {
                foreach (var site in serverManager.Sites)
                {
                    if (site.Name == strWebsitename)
                    {
                        websiteExists = true;
                        break;
                    }
                    websiteExists = false;
                }
            }

            return websiteExists;
        }

        /// <summary>
        /// Runs the text through cmd.exe /C with no window and waits for it to finish; the exit
        /// code is not examined and any exception is swallowed.
        /// </summary>
        public static void ExecuteCommand(string commnd, bool asAdmin = false)
        {
            try
            {
                ProcessStartInfo cmdsi = new ProcessStartInfo("cmd.exe", "/C" + commnd)
                {
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    WindowStyle = ProcessWindowStyle.Hidden
                };

                if (asAdmin)
                {
                    cmdsi.Verb = "runas";
                }

                Process proc = Process.Start(cmdsi);
                proc.WaitForExit();
                proc.Close();
            }
            catch { }
        }

        /// <summary>
        /// Counts as signed in only when the SecretKey, RToken and InstanceName values are all
        /// non-empty.
        /// </summary>
        public static bool IsSignedIn()
        {
            if (!string.IsNullOrEmpty(RegistryHelper.ReadRegKey(RegistryHelper.RegKey.SecretKey))
                && !string.IsNullOrEmpty(RegistryHelper.ReadRegKey(RegistryHelper.RegKey.RToken))
                && !string.IsNullOrEmpty(RegistryHelper.ReadRegKey(RegistryHelper.RegKey.InstanceName)))
                return true;

            return false;
        }

        /// <summary>
        /// The last window handle found by LaunchOrBringToFront is kept in this shared static
        /// field.
        /// </summary>
        static IntPtr handle;
        /// <summary>
        /// If exist, bring app to front. If not, launch
        /// </summary>
        public static void LaunchOrBringToFront()
        {
            // Processes are matched by name without the .exe extension. If none is running, the
            // executable is started only when it exists; otherwise the first match's main window
            // is brought to the front.
            try
            {
                var process = Process.GetProcessesByName("elbeVio");
                if (process.Length == 0)
                {
                    if (File.Exists(Setting.ExeShortcutPath + @"\elbeVio.exe"))
                    {
                        Process.Start(Setting.ExeShortcutPath + @"\elbeVio.exe");
                    }
                }
                else
                {
                    handle = process[0].MainWindowHandle;
                    SetForegroundWindow(handle);
                }
            }
            catch { }
        }
    }
}
