/*
 * Holds fixed paths and names shared across the app, computed once when the type is first used,
 * plus a loader for a sibling service's configuration file. The two registry paths pair with
 * RegistryHelper. One is used for reads and writes through the 32-bit view. The other is used by
 * the WMI watcher, which needs the physical WOW6432Node path on 64-bit Windows.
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
        /// Looks for TelsalioSwipeService.exe.config in this assembly's folder and returns null if
        /// the file is absent. OpenExeConfiguration takes the executable's path and adds .config
        /// itself, so the suffix is stripped first. An open failure is rethrown carrying only the
        /// exception type.
        /// </summary>
        public static Configuration GetTelsalioSwipeServiceConfiguration()
        {
            string strExeFilePath = ExeShortcutPath;
            FileInfo exeFileInfo = new FileInfo(strExeFilePath);
            string dirFilePath = exeFileInfo.Directory.FullName;
            string mFilePath = string.Format("{0}\\{1}", dirFilePath, "TelsalioSwipeService.exe.config");
            if (File.Exists(mFilePath))
            {
                mFilePath = mFilePath.Replace(".config", string.Empty);
                try
                {
                    return ConfigurationManager.OpenExeConfiguration(mFilePath);
                }
                catch (Exception ex) { throw new Exception("Unable to open configuration file. " + ex.GetType().ToString()); }

            }
            return null;
        }

        public Setting() { }
        /// <summary>
        /// Root of the system drive, for example C:\ when Windows is installed there.
        /// </summary>
        public static readonly string WindowsInstallpath = Path.GetPathRoot(Environment.SystemDirectory);
        public static readonly bool Is64Bit = Environment.Is64BitOperatingSystem;
        public static readonly string RegistryPath = @"SOFTWARE\syvaRia\brivaTo";
        public static readonly string RegistryWatcherPath = $@"SOFTWARE{(Is64Bit ? @"\WOW6432Node" : string.Empty)}\syvaRia\brivaTo";
        public static readonly string ExeShortcutPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\";
        public static readonly string ExeShortcutPathStatic = string.Format(@"{0}\syvaRia\brivaTo", Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86));
        public static readonly string WebsitePhyPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\" + "CashDrawer";
        public static readonly string PermissionFile = "UserPermissionFile.igo";

        /// <summary>
        /// Fixed at type initialization. If Setting is first touched inside an ASP.NET request, the
        /// site root is used with every occurrence of \CashDrawer removed. Otherwise the assembly's
        /// folder is used, and that choice holds for the life of the process.
        /// </summary>
        public static readonly string CashDrawerPermissionFilePath = HttpContext.Current != null ? (HttpContext.Current.Server.MapPath("~") + PermissionFile).Replace(@"\CashDrawer", "") : $"{ExeShortcutPath}{PermissionFile}";
        public static readonly string WebsiteName = "CashDrawer";
        public static readonly string ReportPath = @"./Common/ReceiptPrinter/Receipt.rdlc";

        public static readonly string FingerPrintFmdFile = "Fmd.igo";
        /// <summary>
        /// Derived the same way as CashDrawerPermissionFilePath, so both files end up in one
        /// folder.
        /// </summary>
        public static readonly string FingerPrintFmdFilePath = HttpContext.Current != null ? (HttpContext.Current.Server.MapPath("~") + FingerPrintFmdFile).Replace(@"\CashDrawer", "") : $"{ExeShortcutPath}{FingerPrintFmdFile}";
    }
}
