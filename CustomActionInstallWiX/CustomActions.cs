/*
 * Windows Installer custom actions for the application's install, rollback and uninstall steps.
 * RunAfterInstall writes the version and device defaults into the 32-bit HKLM view under
 * Setting.RegistryPath, then creates the shortcuts. If an earlier version was found, it is saved
 * in PreviousVersion, and RollbackEntryPoint later uses that value to undo the install.
 * RunAfterUninstall stops at once during an upgrade. Otherwise it removes the services, the IIS
 * site, folders, registry settings, shortcuts and the Run entry, and swallows most individual
 * failures. Each action logs begin and end markers to the session and turns any exception that
 * reaches its outer catch into ActionResult.Failure.
 */
using System;
#pragma warning disable 1591

namespace CustomActionInstallWiX
{
    using System;
    using System.Reflection;
    using Microsoft.Win32;
    using System.Diagnostics;
    using System.IO;
    using System.Configuration;
    using Microsoft.Deployment.WindowsInstaller;
    using System.Text.RegularExpressions;
    using SharedLibrary;

    /// <summary>
    /// Stateless holder of the installer entry points; each method is found by the installer
    /// through its CustomAction attribute and shares state only through the registry.
    /// </summary>
    public class CustomActions
    {
        /// <summary>
        /// Installation custom action that writes the version and default settings to the registry and creates the shortcuts.
        /// </summary>
        /// <param name="session">Session handle from the installer.</param>
        /// <returns>Returns whether the step is successfull or not. Returns ActionResult.Success to indicate success, ActionResult.Failure to indicate failiure and ActionResult.NotExecuted to indicate action not executed.</returns>

        [CustomAction]
        public static ActionResult RunAfterInstall(Session session)
        {
            // The end marker is written only on the success path, so a log with a begin marker but
            // no end marker shows the action returned Failure.
            session.Log("=== Begin RunAfterInstall ===");

            try
            {
                Version version = Assembly.GetExecutingAssembly().GetName().Version;
                string versionNumber = $"{version.Major}.{version.Minor}.{version.Build}";


                // Uses the 32-bit registry view, the same view RegistryHelper reads and writes, so
                // the values written here are the ones ReadRegKey finds later.
                RegistryKey hklm = RegistryHelper.GetLocalMachineRK();
                if (hklm == null)
                {
                    session.Log("Failed to access HKLM root.");
                    return ActionResult.Failure;
                }
                // Opened writable because values are set on it below; if the key is absent it is
                // created, and the second null check catches a failed creation.
                RegistryKey key = hklm.OpenSubKey(Setting.RegistryPath, true);
                if (key == null)
                {
                    session.Log("Registry path not found, attempting to create: " + Setting.RegistryPath);
                    key = hklm.CreateSubKey(Setting.RegistryPath);
                }
                if (key == null)
                {
                    session.Log("Failed to create registry key: " + Setting.RegistryPath);
                    return ActionResult.Failure;
                }

                // The handle is disposed as soon as the registry writes finish, before the
                // shortcuts are created.
                using (key)
                {
                    Regex r = new Regex(@"^(\d+\.)?(\d+\.)?(\*|\d+)$");
                    string OldVersionNumber = RegistryHelper.ReadRegKey(RegistryHelper.RegKey.Version);
                    // Upgrade case: the valid old version is kept in PreviousVersion for rollback,
                    // and every other setting is left as the user configured it.
                    if (!string.IsNullOrEmpty(OldVersionNumber) && r.IsMatch(OldVersionNumber))
                    {
                        key.SetValue(RegistryHelper.RegKey.PreviousVersion.ToString(), OldVersionNumber);
                        key.SetValue(RegistryHelper.RegKey.Version.ToString(), versionNumber);

                        session.Log("Registry setup - Setting previous verison and version");
                    }
                    else if (!string.IsNullOrEmpty(RegistryHelper.ReadRegKey(RegistryHelper.RegKey.SecretKey)))
                    {
                        key.SetValue(RegistryHelper.RegKey.Version.ToString(), versionNumber);
                        session.Log("Registry setup - Setting version");
                    }
                    else
                    {
                        // Fresh install: each device and connection setting is written as a string
                        // with its default, overwriting any stray value; sign-in values such as
                        // SecretKey, RToken and InstanceName are not written here.
                        key.SetValue(RegistryHelper.RegKey.Version.ToString(), versionNumber);
                        key.SetValue(RegistryHelper.RegKey.ClubName.ToString(), "");
                        key.SetValue(RegistryHelper.RegKey.ClubNum.ToString(), "");
                        key.SetValue(RegistryHelper.RegKey.DoorAccessEnabled.ToString(), "false");
                        key.SetValue(RegistryHelper.RegKey.DoorAccessComPort.ToString(), "");
                        key.SetValue(RegistryHelper.RegKey.DoorAccessOpenSeconds.ToString(), "3");
                        key.SetValue(RegistryHelper.RegKey.BarcodeScanner.ToString(), "1");
                        key.SetValue(RegistryHelper.RegKey.CashDrawer.ToString(), "0");
                        key.SetValue(RegistryHelper.RegKey.ClubCashDrawerID.ToString(), "0");
                        key.SetValue(RegistryHelper.RegKey.CashDrawerName.ToString(), "");
                        key.SetValue(RegistryHelper.RegKey.CreditCardSwiper.ToString(), "0");
                        key.SetValue(RegistryHelper.RegKey.FingerPrintReader.ToString(), "0");
                        key.SetValue(RegistryHelper.RegKey.FingerPrint.ToString(), "0");
                        key.SetValue(RegistryHelper.RegKey.ThermalPrinter.ToString(), "0");
                        key.SetValue(RegistryHelper.RegKey.ReceiptPrinter.ToString(), "0");
                        key.SetValue(RegistryHelper.RegKey.ReceiptCopies.ToString(), "1");
                        key.SetValue(RegistryHelper.RegKey.ReceiptFooter.ToString(), "");
                        key.SetValue(RegistryHelper.RegKey.FacilityID.ToString(), "");
                        key.SetValue(RegistryHelper.RegKey.FacilityCode.ToString(), "");
                        key.SetValue(RegistryHelper.RegKey.FacilityKey.ToString(), "");
                        key.SetValue(RegistryHelper.RegKey.IP.ToString(), "127.0.0.1");
                        key.SetValue(RegistryHelper.RegKey.Port.ToString(), "36016");
                        key.SetValue(RegistryHelper.RegKey.VendorID.ToString(), "07C5");
                        key.SetValue(RegistryHelper.RegKey.ProductID.ToString(), "500");

                        session.Log("Registry setup - Setting fresh install");

                    }
                }
                // Desktop, Start Menu and Startup links in that order; CreateShortcutExe catches
                // its own exceptions, so a failed link never turns the install into a Failure.
                SharedLibrary.CommonFunctions.CreateShortcutExe("BarcodeScanner", Setting.ExeShortcutPathStatic, "D");
                SharedLibrary.CommonFunctions.CreateShortcutExe("BarcodeScanner", Setting.ExeShortcutPathStatic, "S");
                SharedLibrary.CommonFunctions.CreateShortcutExe("BarcodeScanner", Setting.ExeShortcutPathStatic, "SU");
            }
            catch (Exception ex)
            {
                session.Log("Exception in custom action: " + ex.Message);
                return ActionResult.Failure;
            }

            session.Log("=== End RunAfterInstall ===");
            return ActionResult.Success;
        }

        /// <summary>
        /// Rollback custom action that restores the previous version in the registry, or removes the registry key when there was no previous version.
        /// </summary>
        /// <param name="session">Session handle from the installer.</param>
        /// <returns>Returns whether the step is successfull or not. Returns ActionResult.Success to indicate success, ActionResult.Failure to indicate failiure and ActionResult.NotExecuted to indicate action not executed.</returns>

        [CustomAction]
        public static ActionResult RollbackEntryPoint(Session session)
        {
            session.Log("=== Begin RollbackEntryPoint ===");

            try
            {
                // With a PreviousVersion present, only Version is put back and all other settings
                // stay. Without one, the install is treated as fresh and the whole settings key is
                // deleted.
                string previousVersion = RegistryHelper.ReadRegKey(RegistryHelper.RegKey.PreviousVersion);
                if (!string.IsNullOrEmpty(previousVersion))
                {
                   
                    RegistryHelper.WriteRegKey(RegistryHelper.RegKey.Version, previousVersion);
                }
                else
                {
                    RegistryKey hklm = RegistryHelper.GetLocalMachineRK();
                    // DeleteSubKeyTree throws when the key does not exist, and the catch below
                    // then reports Failure.
                    hklm.DeleteSubKeyTree(Setting.RegistryPath);
                }

               
            }
            catch (Exception ex)
            {
                session.Log("Exception in custom action: " + ex.Message);
                return ActionResult.Failure;
            }

            session.Log("=== End RollbackEntryPoint ===");
            return ActionResult.Success;
        }

        /// <summary>
        /// Uninstall custom action. It cleans up services, the IIS site, folders, registry
        /// settings, shortcuts and the Run value, and treats each step as best effort so one
        /// failure does not stop the others.
        /// </summary>
        [CustomAction]
        public static ActionResult RunAfterUninstall(Session session)
        {
            session.Log("=== Begin RunAfterUninstall ===");

            try
            {
                // Skip uninstall steps during upgrade
                string upgradeCD = session.CustomActionData["UPGRADING"];
                // Any non-empty value in the UPGRADING entry of CustomActionData counts as an
                // upgrade, and the action returns Success without removing anything the new
                // version still needs.
                if (!string.IsNullOrEmpty(upgradeCD) )
                {
                    session.Log("Detected UPGRADINGPRODUCTCODE, skipping uninstall steps.");
                    return ActionResult.Success;
                }
                
                session.Log("Proceeding with uninstall cleanup...");
                #region Uninstall services


                try                    
                {
                    // The batch file is started without waiting, and a missing file is ignored, so
                    // the service removal below runs at once.
                    System.Diagnostics.Process.Start("\"" + Setting.ExeShortcutPathStatic + @"\FingerPrint\DPUUninstall.bat" + "\"");
                }
                catch (Exception)
                {
                    
                }

                // Each service is stopped before it is deleted. ExecuteCommand waits for each
                // command to exit, so the delete never runs while the stop is still in progress.
                string command = "net stop CashDrawerService";
                string command1 = "SC DELETE CashDrawerService";

                try
                {

                    SharedLibrary.CommonFunctions.ExecuteCommand(command);
                    SharedLibrary.CommonFunctions.ExecuteCommand(command1);
                }
                catch (Exception ex)
                {
                }
                try
                {
                    command = "net stop CreditCardSwipeService";
                    command1 = "SC DELETE CreditCardSwipeService";


                    SharedLibrary.CommonFunctions.ExecuteCommand(command);
                    SharedLibrary.CommonFunctions.ExecuteCommand(command1);
                }
                catch (Exception ex)
                {
                }
                #endregion

                try
                {
                    // Removes both the site and the application pool that share this name; the
                    // helper checks existence first and swallows its own errors.
                    SharedLibrary.CommonFunctions.RemoveWebsiteinIIS(Setting.WebsiteName);
                }
                catch (Exception)
                {

                }

                try
                {
                    // WebsitePhyPath is relative to this assembly's folder and is deleted
                    // recursively with everything in it.
                    DirectoryInfo directory = new DirectoryInfo(Setting.WebsitePhyPath);
                    if (directory.Exists)
                    {
                        directory.Delete(true);
                    }
                }
                catch (Exception ex)
                {
                }
                try
                {
                    using (RegistryKey hklm = RegistryHelper.GetLocalMachineRK())
                    {
                        // Deletes all stored settings, including sign-in values, so nothing from
                        // this install remains under the key.
                        hklm.DeleteSubKeyTree(Setting.RegistryPath);
                    }

                }
                catch (Exception ex)
                {
                }

                    #region File Download

                    try
                    {
                        // Directory.Delete without recursion throws if the folder still holds
                        // files; the empty catch absorbs that, so leftover content simply stays.
                        if (Directory.Exists(Setting.ExeShortcutPathStatic))
                        {
                            File.Delete(Setting.ExeShortcutPathStatic + @"\" + Setting.PermissionFile);

                            Directory.Delete(Setting.ExeShortcutPathStatic.Replace(@"\iGo360\", ""));

                        }


                    }
                    catch (Exception ex)
                    {
                    }
                #endregion

                // Desktop, Start Menu, and Startup shortcuts
                SharedLibrary.CommonFunctions.DeleteShortcutExe("BarcodeScanner", Setting.ExeShortcutPathStatic, "D");
                SharedLibrary.CommonFunctions.DeleteShortcutExe("BarcodeScanner", Setting.ExeShortcutPathStatic, "S");
                SharedLibrary.CommonFunctions.DeleteShortcutExe("BarcodeScanner", Setting.ExeShortcutPathStatic, "SU");

                // Safety net: delete HKLM Run value created by app's SetStartup()
                RegistryKey hklmRun = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true);
                // This step has no try of its own, so an error here reaches the outer catch and
                // reports Failure. DeleteValue with false does not throw when the value is already
                // gone.
                if (hklmRun != null)
                {
                    hklmRun.DeleteValue("iGo360 Barcode Scanner", false);
                    hklmRun.Dispose();
                }
            }
            catch (Exception ex)
            {
                session.Log("Exception in custom action: " + ex.Message);
                return ActionResult.Failure;
            }

            session.Log("=== End RunAfterUninstall ===");
            return ActionResult.Success;
        }
    }

}
