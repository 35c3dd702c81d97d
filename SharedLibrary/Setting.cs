/*
 * Holds the fixed names and paths shared by the installer and applications. Every static field is
 * computed once, when Setting is first used: some depend on the location of the executing
 * assembly, and the permission and fingerprint file paths depend on whether an ASP.NET request is
 * active at that moment. GetTelsalioSwipeServiceConfiguration opens the swipe service's
 * configuration from the folder this assembly runs from.
 */
using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Web;

namespace SharedLibrary
{
    public class Setting
    {
        /// <summary>
        /// Looks for the service's exe.config in this assembly's folder and returns null when it is
        /// absent. The ".config" suffix is removed because OpenExeConfiguration takes the
        /// executable path and adds it back.
        /// </summary>
        public static System.Configuration.Configuration GetTelsalioSwipeServiceConfiguration()
        {
            FileInfo fileInfo = new FileInfo(ExeShortcutPath);
            var parentDirectoryPath = fileInfo.Directory.FullName;
            var configPath = string.Format(@"{0}\{1}", parentDirectoryPath, "TelsalioSwipeService.exe.config");
            if (File.Exists(configPath))
            {
                configPath = configPath.Replace(".config", string.Empty);
                System.Configuration.Configuration config;
                try
                {
                    config = ConfigurationManager.OpenExeConfiguration(configPath);
                }
                catch (Exception ex)
                {

                    throw new Exception("Unable to open configuration file. " + ex.GetType().ToString());
                }
                return config;
            }
            else
            {
                return null;
            }

        }
        /// <summary>
        /// The root of the system directory's drive, such as "C:\".
        /// </summary>
        public static readonly string WindowsInstallpath = Path.GetPathRoot(Environment.SystemDirectory + Path.DirectorySeparatorChar);
        public static readonly bool Is64Bit = Environment.Is64BitOperatingSystem;
        public static readonly string RegistryPath = @"SOFTWARE\syvaRia\iGO360";
        /// <summary>
        /// The path as seen without registry redirection: on a 64-bit OS, WOW6432Node is inserted
        /// so the WMI watcher sees the same key the 32-bit view writes.
        /// </summary>
        public static readonly string RegistryWatcherPath = string.Format(@"SOFTWARE{0}\syvaRia\iGO360", Is64Bit ? @"\WOW6432Node" : string.Empty);
        /// <summary>
        /// Ends with a backslash, so callers append file names directly.
        /// </summary>
        public static readonly string ExeShortcutPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\";
        public static readonly string ExeShortcutPathStatic = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) + @"\syvaRia\iGO360";
        public static readonly string WebsitePhyPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\CashDrawer";
        public static readonly string PermissionFile = "UserPermissionFile.igo";
        /// <summary>
        /// Inside a web request, the permission file sits beside the app rather than in the site
        /// folder: MapPath "C:\App\CashDrawer\" gives "C:\App\CashDrawer\UserPermissionFile.igo",
        /// and removing "\CashDrawer" leaves "C:\App\UserPermissionFile.igo".
        /// </summary>
        public static readonly string CashDrawerPermissionFilePath = System.Web.HttpContext.Current != null ? 
                (HttpContext.Current.Server.MapPath("~") + Setting.PermissionFile).Replace(Path.DirectorySeparatorChar + "CashDrawer", "") : Setting.ExeShortcutPath + Setting.PermissionFile;
        public static readonly string WebsiteName = "CashDrawer";
        public static readonly string ReportPath = @"./Common/ReceiptPrinter/Receipt.rdlc";
        public static readonly string FingerPrintFmdFile = "Fmd.igo";
        /// <summary>
        /// Applies the same rule as the permission file path, so the web site and the desktop
        /// application resolve the same file.
        /// </summary>
        public static readonly string FingerPrintFmdFilePath = System.Web.HttpContext.Current != null ? (HttpContext.Current.Server.MapPath("~") + Setting.FingerPrintFmdFile).Replace(Path.DirectorySeparatorChar + "CashDrawer", "") : Setting.ExeShortcutPath + Setting.FingerPrintFmdFile;

    }
}
