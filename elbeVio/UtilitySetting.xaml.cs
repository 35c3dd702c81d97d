/*
 * Provides the settings window that reads device and connection options from the registry and lets
 * an administrator change them. On save it registers the drawer with a remote service before
 * writing changes back. Window_Loaded sends the user to the login window when stored credentials
 * are missing. LoadData then fills the controls while _bInitializing stops every change handler
 * from enabling Save. After loading, each handler turns Save on, and ToggleControls keeps the
 * dependent controls and the Utility API box in step with the device boxes. SaveData writes
 * changed registry values only after the cash drawer endpoint accepts the update, then installs or
 * removes Windows services, the IIS website and fingerprint drivers to match.
 */
using Microsoft.Web.Administration;
using Microsoft.Win32;
using Newtonsoft.Json;
using SharedLibrary;
using SharedLibrary.BackEndService;
using SharedLibrary.Log4Net;
using SharedLibrary.Types;
using SharedLibrary.Types.FingerPrint;
using syvaria.Tokenizer.TelsalioSwipeService;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing.Printing;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.ServiceProcess;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;
using Response = SharedLibrary.Types.Response;

namespace elbeVio
{
    public partial class UtilitySetting : Window
    {
        /// <summary>
        /// Shared by all instances; SaveData writes the exception message and stack trace here when
        /// the service call or a later save step throws.
        /// </summary>
        public static ILogService logService = new FileLogService(typeof(UtilitySetting));
        /// <summary>
        /// Holds the facility key read in Window_Loaded; when the registry has none, the literal
        /// written there becomes both the stored and the held value.
        /// </summary>
        private string m_strKey = string.Empty;
        /// <summary>
        /// _bInitializing stays true until LoadData finishes, so change handlers return early while
        /// controls are filled. _bIsAdmin records whether a registry write succeeded, and _bIsNet
        /// records the last connectivity check. _isBubble tells _ChkUtilityAPI_Checked that
        /// ToggleControls, not the user, changed that box.
        /// </summary>
        private bool _bInitializing = true, _bIsAdmin = false, _bIsNet = false, _isBubble = false;
        private List<string> _ignorePrinters = new List<string>
        {
            { "Microsoft XPS Document Writer" }, { "Fax" }, { "PDF" }
        };
        /// <summary>
        /// Filled by GetPrinters with every installed printer and used as the receipt printer
        /// choices after the leading None entry.
        /// </summary>
        private List<string> _thermalPrinters = new List<string>();
        /// <summary>
        /// Filled by GetPrinters with each installed printer name once.
        /// </summary>
        private List<string> _allPrinters = new List<string>();
        /// <summary>
        /// Receipt printer name last read from the registry by LoadPrinterNameComboBox; an empty or
        /// whitespace value means None is selected.
        /// </summary>
        private string _receiptPrinter = string.Empty;
        /// <summary>
        /// LoadData sets this when any device flag except the barcode scanner is stored as 1, and
        /// SaveData sets or clears it when it creates or removes the website. SaveData creates the
        /// IIS site only while this is false and the Utility API box is checked.
        /// </summary>
        private bool _isIISInstalled = false;
        /// <summary>
        /// Reader source created in LoadFingerPrintReaders; its Readers collection backs the
        /// fingerprint combo box and its selectedReader gives the initial choice.
        /// </summary>
        private FPReader _fingerprint;

        /// <summary>
        /// Builds the window with Save turned off; Window_Loaded loads the values afterwards.
        /// </summary>
        public UtilitySetting()
        {
            // Set before InitializeComponent so that handlers raised while the XAML applies
            // initial values return without enabling Save.
            _bInitializing = true;
            InitializeComponent();
            // Disable save button by default
            Disable();
        }

        /// <summary>
        /// Checks the login details, shows the version and loads the settings.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Each of these five values must be non-blank; if any is missing, the login window is
            // shown and this one hidden. The user key is read twice, once for each of two local
            // names.
            String strSecretKey = RegistryHelper.ReadRegKey(RegistryHelper.RegKey.SecretKey);
            String strClubDrawerID = RegistryHelper.ReadRegKey(RegistryHelper.RegKey.ClubCashDrawerID);
            String strUserName = RegistryHelper.ReadRegKey(RegistryHelper.RegKey.User);
            String strLoginUser = RegistryHelper.ReadRegKey(RegistryHelper.RegKey.User);
            String strClubNumber = RegistryHelper.ReadRegKey(RegistryHelper.RegKey.ClubNum);
            if (string.IsNullOrWhiteSpace(strSecretKey) || string.IsNullOrWhiteSpace(strClubDrawerID) ||
                string.IsNullOrWhiteSpace(strUserName) || string.IsNullOrWhiteSpace(strLoginUser)
                || string.IsNullOrEmpty(strClubNumber))
            {
                // Login receives null here; after hiding, this method still continues and loads
                // the settings into the hidden window.
                Login lgn = new Login(null);
                lgn.Show();
                this.Hide();
            }

            try
            {
                //Add Application Version
                Version oVersion = Assembly.GetExecutingAssembly().GetName().Version;
                string strNewVersion = string.Format("{0}.{1}.{2}", oVersion.Major, oVersion.Minor, oVersion.Build);
                this.Title = string.Format("{0} v{1}", this.Title, strNewVersion);
                // Failures in this block, including from this configuration call, are shown in a
                // message box and loading still continues.
                SharedLibrary.Setting.GetTelsalioSwipeServiceConfiguration();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            //set key
            m_strKey = RegistryHelper.ReadRegKey(RegistryHelper.RegKey.FacilityKey);
            // A missing facility key is seeded in the registry with this literal, so the
            // decryption in LoadData has a key to use.
            if (String.IsNullOrEmpty(m_strKey))
            {
                RegistryHelper.WriteRegKey(RegistryHelper.RegKey.FacilityKey, "REPLACE_WITH_BASE64_KEY");
                m_strKey = "REPLACE_WITH_BASE64_KEY";
            }

            // _bInitializing drops to false only after LoadData, so control changes made while
            // loading never enable Save.
            LoadData();
            _bInitializing = false;
        }

        /// <summary>
        /// Fills every control from the registry, supplying defaults for missing values, and closes
        /// the application when the registry cannot be written. Because it runs under
        /// _bInitializing, the IsChecked and Text assignments below do not enable Save. It ends by
        /// refreshing the printer, receipt and fingerprint controls and calling ToggleControls.
        /// </summary>
        public void LoadData()
        {
            try
            {
                // Rights are tested by writing the barcode flag back. A blank value becomes "1"
                // and any other value is rewritten unchanged, so the stored setting is kept, while
                // a write that throws marks the user as not an administrator.
                string IsBarcodeInstalled = RegistryHelper.ReadRegKey(RegistryHelper.RegKey.BarcodeScanner);

                RegistryHelper.WriteRegKey(RegistryHelper.RegKey.BarcodeScanner, string.IsNullOrWhiteSpace(IsBarcodeInstalled) ? "1" : IsBarcodeInstalled);

                _bIsAdmin = true;
            }
            catch
            {
                _bIsAdmin = false;
            }

            if (!_bIsAdmin)
            {
                MessageBox.Show("You do not have permission to update the settings, please run the application using administrator access to update the settings.", "Permission restricted", MessageBoxButton.OK);
                // Shutdown ends the whole application; the return keeps the remaining reads from
                // filling controls.
                Application.Current.Shutdown();
                return;
            }

            // A missing Port falls back to 36016, the same default used for the port text box and
            // the print test URL.
            Common.Global.Portnumber = (RegistryHelper.ReadRegKey(RegistryHelper.RegKey.Port) == null) ? "36016" : RegistryHelper.ReadRegKey(RegistryHelper.RegKey.Port);

            // Both combo boxes are filled here so that the stored COM port and seconds assigned
            // below can match an item.
            LoadComPortComboBox();
            LoadSecondsComboBox();
            string strIsDoorAccess = RegistryHelper.ReadRegKey(RegistryHelper.RegKey.DoorAccessEnabled);
            bool isDoorEnabled = false;
            // SaveData stores this as "True" or "False". Anything that does not parse, including a
            // missing value, leaves door access off and both door combo boxes disabled.
            if (!Boolean.TryParse(strIsDoorAccess, out isDoorEnabled))
            {
                isDoorEnabled = false;
            }
            _cbEnableDoorAccess.IsChecked = isDoorEnabled;
            _cmbComPort.IsEnabled = isDoorEnabled;
            _cmbComPort.SelectedValue = RegistryHelper.ReadRegKey(RegistryHelper.RegKey.DoorAccessComPort);
            _cmbDoorTime.IsEnabled = isDoorEnabled;
            _cmbDoorTime.SelectedValue = RegistryHelper.ReadRegKey(RegistryHelper.RegKey.DoorAccessOpenSeconds);

            // Passes the facility key seeded in Window_Loaded and the stored facility ID to
            // Encryption.Decrypt, and shows the result.
            _txtFacilityID.Text = Encryption.Decrypt(RegistryHelper.ReadRegKey(RegistryHelper.RegKey.FacilityKey), RegistryHelper.ReadRegKey(RegistryHelper.RegKey.FacilityID));

            _txtClubName.Text = RegistryHelper.ReadRegKey(RegistryHelper.RegKey.ClubName);
            _txtClubNumber.Text = RegistryHelper.ReadRegKey(RegistryHelper.RegKey.ClubNum);
            // The user name is stored encrypted, and the false argument is passed to
            // DecryptQueryString as it stands.
            _txtLoginUser.Text = CommonFunctions.DecryptQueryString(RegistryHelper.ReadRegKey(RegistryHelper.RegKey.User), false);
            // Every device box is cleared first, and each is then checked only when its registry
            // flag is exactly "1"; the second box of each pair mirrors the first.
            _ChkBarcodeInstaller.IsChecked = false;
            _ChkCreditCardSwiper.IsChecked = false;
            _ChkCashDrawer.IsChecked = _ChkCashDrawer1.IsChecked = false;
            _ChkBiometrics.IsChecked = _ChkBiometrics1.IsChecked = false;
            _ChkThermalPrinter.IsChecked = _ChkThermalPrinter1.IsChecked = false;
            string strValue = string.Empty;

            strValue = RegistryHelper.ReadRegKey(RegistryHelper.RegKey.BarcodeScanner);
            if (!string.IsNullOrEmpty(strValue) && strValue == "1")
            {
                _ChkBarcodeInstaller.IsChecked = true;
            }

            // Checking the cash drawer, card swiper, thermal printer, fingerprint or signature pad
            // flag also sets _isIISInstalled, which stops SaveData from creating the website
            // again.
            strValue = RegistryHelper.ReadRegKey(RegistryHelper.RegKey.CashDrawer);
            if (!string.IsNullOrEmpty(strValue) && strValue == "1")
            {
                _ChkCashDrawer.IsChecked = _ChkCashDrawer1.IsChecked = true;
                _isIISInstalled = true;
            }

            strValue = RegistryHelper.ReadRegKey(RegistryHelper.RegKey.CreditCardSwiper);
            if (!string.IsNullOrEmpty(strValue) && strValue == "1")
            {
                _ChkCreditCardSwiper.IsChecked = true;
                _isIISInstalled = true;
            }

            strValue = RegistryHelper.ReadRegKey(RegistryHelper.RegKey.ThermalPrinter);
            if (!string.IsNullOrEmpty(strValue) && strValue == "1")
            {
                _ChkThermalPrinter.IsChecked = _ChkThermalPrinter1.IsChecked = true;
                _isIISInstalled = true;
            }

            strValue = RegistryHelper.ReadRegKey(RegistryHelper.RegKey.FingerPrint);
            if (!string.IsNullOrEmpty(strValue) && strValue == "1")
            {
                _ChkBiometrics.IsChecked = _ChkBiometrics1.IsChecked = true;
                _isIISInstalled = true;
            }

            strValue = RegistryHelper.ReadRegKey(RegistryHelper.RegKey.SignaturePad);
            if (!string.IsNullOrEmpty(strValue) && strValue == "1")
            {
                _ChkSigPad.IsChecked = true;
                _isIISInstalled = true;
            }

            // Missing IP, port, product ID and vendor ID fall back to fixed defaults; an empty
            // stored string is not null and is shown as empty.
            if (RegistryHelper.ReadRegKey(RegistryHelper.RegKey.IP) != null)
            {
                _txtIP.Text = RegistryHelper.ReadRegKey(RegistryHelper.RegKey.IP);
            }
            else
            {
                _txtIP.Text = "127.0.0.1";
            }

            if (RegistryHelper.ReadRegKey(RegistryHelper.RegKey.Port) != null)
            {
                _txtPort.Text = RegistryHelper.ReadRegKey(RegistryHelper.RegKey.Port);
            }
            else
            {
                _txtPort.Text = "36016";
            }

            _txtDrawerName.Text = RegistryHelper.ReadRegKey(RegistryHelper.RegKey.CashDrawerName);
            // A blank drawer name is replaced by this computer's name, so a machine called POS1
            // gets the drawer name POS1.
            if (string.IsNullOrWhiteSpace(_txtDrawerName.Text))
            {
                _txtDrawerName.Text = System.Environment.MachineName;
            }

            if (RegistryHelper.ReadRegKey(RegistryHelper.RegKey.ProductID) != null)
            {
                _txtProductID.Text = RegistryHelper.ReadRegKey(RegistryHelper.RegKey.ProductID);
            }
            else
            {
                _txtProductID.Text = "0500";
            }

            if (RegistryHelper.ReadRegKey(RegistryHelper.RegKey.VendorID) != null)
            {
                _txtVendorID.Text = RegistryHelper.ReadRegKey(RegistryHelper.RegKey.VendorID);
            }
            else
            {
                _txtVendorID.Text = "07C5";
            }
            // The Utility API box reflects whether any of the five service-backed devices is on;
            // the barcode scanner does not count. _bInitializing keeps its handler from checking
            // every device here.
            if (_ChkThermalPrinter.IsChecked == true || _ChkBiometrics.IsChecked == true || _ChkCashDrawer.IsChecked == true || _ChkCreditCardSwiper.IsChecked==true || _ChkSigPad.IsChecked==true)
            {
                _ChkUtilityAPI.IsChecked = true;
            }
            else
            {
                _ChkUtilityAPI.IsChecked = false;
            }

            // Receipt copies, footer and reader list load before ToggleControls, which then
            // enables or disables them from the device boxes.
            LoadPrinterReceiptCopies();
            LoadReceiptFooter();
            // true selects the reader that the fingerprint source reports as selected.
            LoadFingerPrintReaders(true);
            LoadPrinterNameComboBox();
            ToggleControls();
        }

        /// <summary>
        /// Keeps Save off until a change handler turns it on after loading.
        /// </summary>
        private void Disable()
        {
            _btnSave.IsEnabled = false;
        }

        /// <summary>
        /// Saves only when the user is an administrator and the service URL can be opened, and
        /// sends the update only while Save is enabled. The remote update runs first. Only when it
        /// returns a drawer ID other than -1 or 0 are registry values written, each one only when
        /// it differs from what is stored. Services, the IIS site and drivers are then changed to
        /// match the written values.
        /// </summary>
        private void SaveData()
        {
            if (_bIsAdmin == true)
            {
                // The popup is drawn through AllowUIToUpdate before the blocking network calls
                // below.
                PleaseWaitToggle(show: true);

                // Up to three attempts open the service URL. The first success sets _bIsNet and
                // stops the loop, and three failures leave it false; failing once and then
                // succeeding takes two attempts.
                int intCount = 0;
                using (Socket sock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
                {
                    while (intCount < 3)
                    {
                        intCount++;
                        try
                        {
                            using (WebClient client = new WebClient())
                            using (client.OpenRead(CommonFunctions.Get360UtilityWCFURL()))
                            {
                                _bIsNet = true;
                            }
                            break;
                        }
                        catch
                        {
                            _bIsNet = false;
                        }
                    }
                }

                if (_bIsNet == true)
                {
                    // Nothing is sent when Save is already disabled, such as after a previous
                    // successful save.
                    if (_btnSave.IsEnabled)
                    {
                        EmployeesDetailRequest emplDetails = new EmployeesDetailRequest();
                        emplDetails.IPAddress = _txtIP.Text;
                        long port;
                        // The port must parse as a whole number: "36016" passes, while "36a16" or
                        // an empty box stops the save with a message.
                        if (!long.TryParse(_txtPort.Text, out port))
                        {
                            PleaseWaitToggle(show: false);
                            MessageBox.Show("Please enter a valid port number.", "Invalid port", MessageBoxButton.OK);
                            return;
                        }
                        emplDetails.Port = port;
                        emplDetails.VendorID = _txtVendorID.Text;
                        emplDetails.ProductID = _txtProductID.Text;
                        emplDetails.CashDrawerName = _txtDrawerName.Text;
                        emplDetails.IsBatch = false;
                        emplDetails.ClubNumber = _txtClubNumber.Text;
                        // The club drawer ID is stored encrypted; when it is missing, "0" is sent
                        // instead.
                        if (RegistryHelper.ReadRegKey(RegistryHelper.RegKey.ClubCashDrawerID) != null)
                        {
                            emplDetails.ClubDrawerID = CommonFunctions.DecryptQueryString(RegistryHelper.ReadRegKey(RegistryHelper.RegKey.ClubCashDrawerID), false);
                        }
                        else
                        {
                            emplDetails.ClubDrawerID = "0";
                        }

                        try
                        {
                            // Adds TLS 1.2 to the protocols already allowed before the endpoint is
                            // called.
                            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
                            CashDrawerClient cs = CommonFunctionsWCF.GetCashDrawerEndPoint();
                            emplDetails.SecretKey = CommonFunctions.DecryptQueryString(RegistryHelper.ReadRegKey(RegistryHelper.RegKey.SecretKey), false);
                            // Every registry write below depends on this call succeeding. An
                            // exception from it or from any later step lands in the catch, which
                            // logs it and reports an authorization failure.
                            UtilitySettingResponse response = cs.UpdateUserPermissionRequest(emplDetails);
                            // if the response is 0 it failed to update
                            // if the response is -1 it means that drawer is already existing for this club
                            if (response.ClubCashDrawerID == -1)
                            {
                                PleaseWaitToggle(show: false);

                                MessageBox.Show("Name already exists! Please enter different name.",
                                "Name already exists!", MessageBoxButton.OK);

                                return;
                            }
                            else if (response.ClubCashDrawerID == 0)
                            {
                                PleaseWaitToggle(show: false);
                                MessageBox.Show("Utility settings has not been saved.", "Error : Update Failed", MessageBoxButton.OK);
                                return;
                            }

                            // Each flag is compared with "1" or "0" from its box, so unchanged
                            // settings trigger no shortcut, service or driver work. Enabling the
                            // scanner creates shortcuts of kinds D and S; disabling it deletes D,
                            // S and SU.
                            if (RegistryHelper.ReadRegKey(RegistryHelper.RegKey.BarcodeScanner) != (_ChkBarcodeInstaller.IsChecked == true ? "1" : "0"))
                            {
                                RegistryHelper.WriteRegKey(RegistryHelper.RegKey.BarcodeScanner, _ChkBarcodeInstaller.IsChecked == true ? "1" : "0");
                                if (_ChkBarcodeInstaller.IsChecked == true)
                                {
                                    CommonFunctions.CreateShortcutExe("BarcodeScanner", SharedLibrary.Setting.ExeShortcutPath, "D");
                                    CommonFunctions.CreateShortcutExe("BarcodeScanner", SharedLibrary.Setting.ExeShortcutPath, "S");
                                }
                                else
                                {
                                    CommonFunctions.DeleteShortcutExe("BarcodeScanner", SharedLibrary.Setting.ExeShortcutPath, "D");
                                    CommonFunctions.DeleteShortcutExe("BarcodeScanner", SharedLibrary.Setting.ExeShortcutPath, "S");
                                    CommonFunctions.DeleteShortcutExe("BarcodeScanner", SharedLibrary.Setting.ExeShortcutPath, "SU");
                                }
                            }

                            if (RegistryHelper.ReadRegKey(RegistryHelper.RegKey.CreditCardSwiper) != (_ChkCreditCardSwiper.IsChecked == true ? "1" : "0"))
                            {
                                RegistryHelper.WriteRegKey(RegistryHelper.RegKey.CreditCardSwiper, _ChkCreditCardSwiper.IsChecked == true ? "1" : "0");
                                if (_ChkCreditCardSwiper.IsChecked == true)
                                {
                                    CreditCardSwipeExeRun();
                                }
                                else
                                {
                                    CreditCardSwipeExeStop();
                                }
                            }
                            // The website is created only while _isIISInstalled is false;
                            // unchecking the Utility API box removes it every time Save runs.
                            if (_ChkUtilityAPI.IsChecked == true)
                            {
                                if (!_isIISInstalled)
                                {
                                    CreateWebsiteinIIS(Setting.WebsiteName, Setting.WebsitePhyPath);
                                    _isIISInstalled = true;
                                }
                            }
                            else
                            {
                                _isIISInstalled = false;
                                CommonFunctions.RemoveWebsiteinIIS(Setting.WebsiteName);
                            }

                            // Turning the cash drawer flag on registers and starts the cash drawer
                            // service; turning it off stops and deletes it.
                            if (RegistryHelper.ReadRegKey(RegistryHelper.RegKey.CashDrawer) != (_ChkCashDrawer.IsChecked == true ? "1" : "0"))
                            {
                                RegistryHelper.WriteRegKey(RegistryHelper.RegKey.CashDrawer, _ChkCashDrawer.IsChecked == true ? "1" : "0");
                                if (_ChkCashDrawer.IsChecked == true)
                                {
                                    CashDrawerServiceExeRun();
                                }
                                else
                                {
                                    CashDrawerServiceExeStop();
                                }
                            }

                            // Door access is stored as the text of the box's IsChecked, "True" or
                            // "False", which LoadData parses back.
                            if (RegistryHelper.ReadRegKey(RegistryHelper.RegKey.DoorAccessEnabled) != _cbEnableDoorAccess.IsChecked.ToString())
                            {
                                RegistryHelper.WriteRegKey(RegistryHelper.RegKey.DoorAccessEnabled, _cbEnableDoorAccess.IsChecked.ToString());
                            }

                            if (RegistryHelper.ReadRegKey(RegistryHelper.RegKey.DoorAccessComPort) != _cmbComPort.Text)
                            {
                                RegistryHelper.WriteRegKey(RegistryHelper.RegKey.DoorAccessComPort, _cmbComPort.Text);
                            }

                            if (RegistryHelper.ReadRegKey(RegistryHelper.RegKey.DoorAccessOpenSeconds) != _cmbDoorTime.Text)
                            {
                                RegistryHelper.WriteRegKey(RegistryHelper.RegKey.DoorAccessOpenSeconds, _cmbDoorTime.Text);
                            }



                            // Save is turned off here, before the remaining writes, so a later
                            // exception still leaves it disabled.
                            _btnSave.IsEnabled = false;

                            if (RegistryHelper.ReadRegKey(RegistryHelper.RegKey.CashDrawerName) != _txtDrawerName.Text)
                            {
                                RegistryHelper.WriteRegKey(RegistryHelper.RegKey.CashDrawerName, _txtDrawerName.Text);
                            }

                            if (RegistryHelper.ReadRegKey(RegistryHelper.RegKey.IP) != _txtIP.Text)
                            {
                                RegistryHelper.WriteRegKey(RegistryHelper.RegKey.IP, _txtIP.Text);
                            }

                            // A changed port is also applied to the existing IIS site binding,
                            // which reads the port from the text box.
                            if (RegistryHelper.ReadRegKey(RegistryHelper.RegKey.Port) != _txtPort.Text)
                            {
                                RegistryHelper.WriteRegKey(RegistryHelper.RegKey.Port, _txtPort.Text);
                                UpdatePortbinding();
                            }

                            if (RegistryHelper.ReadRegKey(RegistryHelper.RegKey.VendorID) != _txtVendorID.Text)
                            {
                                RegistryHelper.WriteRegKey(RegistryHelper.RegKey.VendorID, _txtVendorID.Text);
                            }

                            if (RegistryHelper.ReadRegKey(RegistryHelper.RegKey.ProductID) != _txtProductID.Text)
                            {
                                RegistryHelper.WriteRegKey(RegistryHelper.RegKey.ProductID, _txtProductID.Text);
                            }

                            // "None" is written as an empty string. The comparison uses the
                            // displayed name, so a stored empty value and a None selection differ
                            // and the empty value is written again.
                            if (_cmbPrinterName.SelectedItem != null)
                            {
                                string printerName = _cmbPrinterName.SelectedItem.ToString();
                                if (RegistryHelper.ReadRegKey(RegistryHelper.RegKey.ReceiptPrinter) != printerName)
                                {
                                    if (printerName == "None")
                                    {
                                        printerName = string.Empty;
                                    }
                                    RegistryHelper.WriteRegKey(RegistryHelper.RegKey.ReceiptPrinter, printerName);
                                }
                            }
                            else
                            {
                                RegistryHelper.WriteRegKey(RegistryHelper.RegKey.ReceiptPrinter, string.Empty);
                            }

                            // A blank copies value is stored as "1", matching the default used by
                            // LoadPrinterReceiptCopies.
                            string printerCopies = _cmbPrinterCopies.SelectedValue.ToString();
                            if (RegistryHelper.ReadRegKey(RegistryHelper.RegKey.ReceiptCopies) != printerCopies)
                            {
                                if (string.IsNullOrWhiteSpace(printerCopies))
                                {
                                    printerCopies = "1";
                                }
                                RegistryHelper.WriteRegKey(RegistryHelper.RegKey.ReceiptCopies, printerCopies);
                            }

                            // The untrimmed footer is compared but the trimmed one is stored, so
                            // trailing spaces cause a write of the trimmed text.
                            if (RegistryHelper.ReadRegKey(RegistryHelper.RegKey.ReceiptFooter) != _txtReceiptFooter.Text)
                            {
                                RegistryHelper.WriteRegKey(RegistryHelper.RegKey.ReceiptFooter, _txtReceiptFooter.Text.Trim());
                            }

                            // The drawer ID returned by the service replaces the stored one when
                            // it differs; a response of 42 is stored as the encrypted text "42".
                            if (CommonFunctions.DecryptQueryString(RegistryHelper.ReadRegKey(RegistryHelper.RegKey.ClubCashDrawerID), false) != response.ClubCashDrawerID.ToString())
                            {
                                RegistryHelper.WriteRegKey(RegistryHelper.RegKey.ClubCashDrawerID, CommonFunctions.EncryptQueryString(response.ClubCashDrawerID.ToString()));
                            }
                            if (RegistryHelper.ReadRegKey(RegistryHelper.RegKey.ThermalPrinter) != (_ChkThermalPrinter.IsChecked == true ? "1" : "0"))
                            {
                                RegistryHelper.WriteRegKey(RegistryHelper.RegKey.ThermalPrinter, _ChkThermalPrinter.IsChecked == true ? "1" : "0");
                            }
                            if (RegistryHelper.ReadRegKey(RegistryHelper.RegKey.SignaturePad) != (_ChkSigPad.IsChecked == true ? "1" : "0"))
                            {
                                RegistryHelper.WriteRegKey(RegistryHelper.RegKey.SignaturePad, _ChkSigPad.IsChecked == true ? "1" : "0");
                            }
                            bool isRestartRequired = false;
                            // Enabling fingerprints runs the install batch file and asks for a
                            // restart afterwards; disabling runs the uninstall batch file without
                            // one.
                            if (RegistryHelper.ReadRegKey(RegistryHelper.RegKey.FingerPrint) != (_ChkBiometrics.IsChecked == true ? "1" : "0"))
                            {
                                RegistryHelper.WriteRegKey(RegistryHelper.RegKey.FingerPrint, _ChkBiometrics.IsChecked == true ? "1" : "0");
                                _cmbFingerPrintReader.IsEnabled = _ChkBiometrics.IsChecked == true;
                                if (_ChkBiometrics.IsChecked == true)
                                {
                                    CommonFunctions.ExecuteBatFile("FingerPrint\\DPUInstall.bat");
                                    isRestartRequired = true;
                                }
                                else
                                {
                                    CommonFunctions.ExecuteBatFile("FingerPrint\\DPUUninstall.bat");
                                }
                            }

                            // The reader is saved only when the fingerprint flag now reads "1" and
                            // a reader is selected, so a reader choice is ignored while
                            // fingerprints are off.
                            if (RegistryHelper.ReadRegKey(RegistryHelper.RegKey.FingerPrint) == "1" && _cmbFingerPrintReader.SelectedValue != null && RegistryHelper.ReadRegKey(RegistryHelper.RegKey.FingerPrintReader) != _cmbFingerPrintReader.SelectedValue.ToString())
                            {
                                RegistryHelper.WriteRegKey(RegistryHelper.RegKey.FingerPrintReader, _cmbFingerPrintReader.SelectedValue.ToString());
                            }
                            PleaseWaitToggle(show: false);

                            if (!isRestartRequired)
                            {
                                MessageBox.Show("Utility settings has been saved successfully.", "Settings Saved", MessageBoxButton.OK);
                            }
                            else
                            {
                                // Answering Yes runs shutdown with -r -t 0, which restarts Windows
                                // immediately.
                                if (MessageBox.Show("Utility settings has been saved successfully. Your PC needs to be restarted in order to get the effect of the finger print. Press 'Yes' to restart it now, and 'No' for later.", "Settings Saved", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                                {
                                    var fileName = @"shutdown.exe";
                                    var action = "-r -t 0";
                                    Process.Start(new ProcessStartInfo(fileName, action));
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any failure after the connectivity check is logged with its stack
                            // trace and shown as an authorization failure.
                            PleaseWaitToggle(show: false);
                            logService.Error("[Method : SaveData]         [Exception " + ex.Message + "]         [ StackTrace " + ex.StackTrace + "]");
                            MessageBox.Show("You are not authorized to edit the settings.", "Authentication failed", MessageBoxButton.OK);
                        }
                    }
                }
                else
                {
                    // Reached after all three connectivity attempts fail.
                    PleaseWaitToggle(show: false);
                    MessageBox.Show("Internet connection not found, please check your internet connection and try again.", "Internet connection not found", MessageBoxButton.OK);
                    return;
                }
            }
            else
            {
                // A non-administrator who reaches save is told so, and the whole application
                // closes.
                MessageBox.Show("You do not have permission to update the settings, please run the application using administrator access to update the settings.", "Permission restricted", MessageBoxButton.OK);
                Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// Save button is enabled when the barcode installer or credit card swiper checkbox changes
        /// </summary>
        private void _ChkBarcodeInstaller_Checked(object sender, RoutedEventArgs e)
        {
            // Events raised while LoadData fills controls are ignored; afterwards Save is enabled
            // only for administrators.
            if (_bInitializing)
            {
                return;
            }

            _btnSave.IsEnabled = _bIsAdmin;
            ToggleControls();
        }

        /// <summary>
        /// Saving runs on the UI thread and blocks it during the network calls; PleaseWaitToggle
        /// forces the popup to draw first.
        /// </summary>
        private void _btnSave_Click(object sender, RoutedEventArgs e)
        {
            SaveData();
        }

        /// <summary>
        /// Close raises Window_Closing, which prompts only if Save is still enabled. A No answer or
        /// a successful save turns Save off, so the question is asked once. A failed or cancelled
        /// save leaves it on, and the closing handler asks again.
        /// </summary>
        private void _btnClose_Click(object sender, RoutedEventArgs e)
        {
            if (_btnSave.IsEnabled)
            {
                var result = MessageBox.Show("Settings have changed, do you wish to save the changes?", "Changed Settings", MessageBoxButton.YesNoCancel, MessageBoxImage.Question, MessageBoxResult.Cancel);
                if (result == MessageBoxResult.Cancel)
                {
                    return;
                }

                if (result == MessageBoxResult.Yes)
                {
                    SaveData();
                }
                else if (result == MessageBoxResult.No)
                {
                    _btnSave.IsEnabled = false;
                }
            }

            Close();
        }

        /// <summary>
        /// Any text change after loading marks the settings as changed, even if the text is typed
        /// back to its stored value.
        /// </summary>
        private void _txtIP_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (_bInitializing)
            {
                return;
            }

            _btnSave.IsEnabled = _bIsAdmin;
        }

        /// <summary>
        /// Port validation happens only in SaveData, so any text here enables Save.
        /// </summary>
        private void _txtPort_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (_bInitializing)
            {
                return;
            }

            _btnSave.IsEnabled = _bIsAdmin;
        }

        private void _txtVendorID_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (_bInitializing)
            {
                return;
            }

            _btnSave.IsEnabled = _bIsAdmin;
        }

        private void _txtProductID_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (_bInitializing)
            {
                return;
            }

            _btnSave.IsEnabled = _bIsAdmin;
        }

        /// <summary>
        /// Cancel keeps the window open with Save still enabled, and Yes saves first. Unless
        /// cancelled, closing this window always shuts the whole application down.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (_btnSave.IsEnabled && _bIsAdmin)
            {
                var result = MessageBox.Show("Settings have changed, do you wish to save the changes?", "Changed Settings", MessageBoxButton.YesNoCancel, MessageBoxImage.Question, MessageBoxResult.Cancel);

                if (result == MessageBoxResult.Cancel)
                {
                    _btnSave.IsEnabled = true;
                    e.Cancel = true;
                    return;
                }
                else if (result == MessageBoxResult.Yes)
                {
                    SaveData();
                }
                else if (result == MessageBoxResult.No)
                {
                    _btnSave.IsEnabled = false;
                }
            }

            Application.Current.Shutdown();
        }

        private void _cmbDoorTime_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_bInitializing)
            {
                return;
            }

            _btnSave.IsEnabled = _bIsAdmin;
        }

        private void _cmbComPort_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_bInitializing)
            {
                return;
            }

            _btnSave.IsEnabled = _bIsAdmin;
        }

        /// <summary>
        /// Checked and Unchecked share this logic: both door combo boxes follow the box and are
        /// enabled only while door access is on.
        /// </summary>
        private void _cbEnableDoorAccess_Checked(object sender, RoutedEventArgs e)
        {
            if (_bInitializing)
            {
                return;
            }

            _cmbComPort.IsEnabled = (bool)_cbEnableDoorAccess.IsChecked;
            _cmbDoorTime.IsEnabled = (bool)_cbEnableDoorAccess.IsChecked;
            _btnSave.IsEnabled = _bIsAdmin;
        }

        private void _cbEnableDoorAccess_Unchecked(object sender, RoutedEventArgs e)
        {
            if (_bInitializing)
            {
                return;
            }

            _cmbComPort.IsEnabled = (bool)_cbEnableDoorAccess.IsChecked;
            _cmbDoorTime.IsEnabled = (bool)_cbEnableDoorAccess.IsChecked;
            _btnSave.IsEnabled = _bIsAdmin;
        }

        /// <summary>
        /// The leading empty item lets no port be chosen, which is saved as an empty string. With
        /// COM1 and COM3 present, the list is "", COM1, COM3.
        /// </summary>
        private void LoadComPortComboBox()
        {
            _cmbComPort.Items.Clear();
            string[] strPorts = System.IO.Ports.SerialPort.GetPortNames();
            _cmbComPort.Items.Add(string.Empty);
            foreach (var port in strPorts)
            {
                _cmbComPort.Items.Add(port);
            }
        }

        /// <summary>
        /// Offers opening times from 3 to 29 seconds, 27 items, stored as text so they match the
        /// saved string.
        /// </summary>
        private void LoadSecondsComboBox()
        {
            _cmbDoorTime.Items.Clear();
            for (int i = 3; i < 30; i++)
            {
                _cmbDoorTime.Items.Add(i.ToString());
            }
        }

        private void _txtDrawerName_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (_bInitializing)
            {
                return;
            }

            _btnSave.IsEnabled = _bIsAdmin;
        }

        /// <summary>
        /// Rewrites the first HTTP binding of the configured website to listen on the text box
        /// port, on all addresses with no host name; port 9000 gives "*:9000:". Outcomes other than
        /// an exception go only to the console, so a missing site or binding shows nothing in the
        /// window.
        /// </summary>
        private void UpdatePortbinding()
        {
            try
            {
                using (ServerManager serverManager = new ServerManager())
                {
                    string SiteName = Setting.WebsiteName;
                    string newBindingInformation = "*:" + _txtPort.Text + ":";
                    string protocol = "http";
                    Site site = serverManager.Sites.Where(q => q.Name == SiteName).FirstOrDefault();
                    if (site == null)
                    {
                        Console.WriteLine("The specified site name does not exist in IIS!");
                    }
                    else
                    {
                        Console.WriteLine("site Name" + site);
                        bool BindingFlag = false;
                        // Only the first binding with protocol http is changed, and CommitChanges
                        // runs only when one was found.
                        foreach (var bind in site.Bindings)
                        {
                            if (bind.Protocol.Equals(protocol))
                            {
                                BindingFlag = true;
                                bind.BindingInformation = newBindingInformation;
                                break;
                            }
                        }
                        if (BindingFlag)
                        {
                            serverManager.CommitChanges();
                            Console.WriteLine("The specified New binding Change successfully completed on this site!");
                        }
                        else
                        {
                            Console.WriteLine("The specified old binding does not exist on this site!");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Enables the IIS features through dism, makes sure the web publishing service is running,
        /// then creates the app pool and site if the site does not exist yet. The service and site
        /// steps sit in finally and catch their own errors, so they run even when dism fails.
        /// </summary>
        private void CreateWebsiteinIIS(string websitename, string phypath)
        {
            try
            {
                try
                {
                    CommonFunctions.ExecuteCommand("dism /NoRestart /Online /Enable-Feature /all /featurename:IIS-ASPNET45", false);
                    CommonFunctions.ExecuteCommand("dism /NoRestart /Online /Enable-Feature /featurename:IIS-WebServerRole /Featurename:IIS-WebServer /Featurename:IIS-ApplicationDevelopment /Featurename:IIS-DefaultDocument /Featurename:IIS-CommonHttpFeatures /Featurename:IIS-ISAPIFilter /Featurename:IIS-ISAPIExtensions /Featurename:IIS-NetFxExtensibility /Featurename:IIS-RequestFiltering /Featurename:IIS-Security /Featurename:IIS-ASPNET /Featurename:IIS-ASPNET45", false);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK);
                }
                finally
                {
                    try
                    {
                        ServiceController service = new ServiceController("World Wide Web Publishing Service");
                        // The service is started only from Stopped or StopPending; any failure
                        // here, such as the service not existing, is ignored.
                        if (service.Status.Equals(ServiceControllerStatus.Stopped) || service.Status.Equals(ServiceControllerStatus.StopPending))
                        {
                            service.Start();
                        }
                    }
                    catch
                    {
                    }

                    try
                    {
                        // The pool and the site both take the website name; the port comes from
                        // the text box, with an empty host name.
                        if (IsWebsiteExists(websitename) == false)
                        {
                            CreateAppPool(websitename, true, ManagedPipelineMode.Integrated, "v4.0");
                            CreateIISWebsite(websitename, "", phypath, websitename, _txtPort.Text);
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Scans the IIS sites for an exact, case-sensitive name match and returns false when there
        /// are no sites.
        /// </summary>
        public static bool IsWebsiteExists(string strWebsitename)
        {
            bool isStatus = false;
            using (ServerManager iisManager = new ServerManager())
            {
                foreach (Site iissite in iisManager.Sites)
                {
                    if (iissite.Name == strWebsitename)
                    {
                        isStatus = true;
                        break;
                    }
                    else
                    {
                        isStatus = false;
                    }
                }
            }

            return isStatus;
        }

        /// <summary>
        /// Adds an application pool with the given runtime version and pipeline mode and 32-bit
        /// applications enabled, and commits it at once.
        /// </summary>
        static void CreateAppPool(string poolname, bool enable32bitOn64, ManagedPipelineMode mode, string runtimeVersion = "v4.0")
        {
            using (ServerManager serverManager = new ServerManager())
            {
                ApplicationPool newPool = serverManager.ApplicationPools.Add(poolname);
                newPool.ManagedRuntimeVersion = runtimeVersion;
                newPool.Enable32BitAppOnWin64 = true;
                newPool.ManagedPipelineMode = mode;
                serverManager.CommitChanges();
            }
        }

        /// <summary>
        /// Creates an HTTP site bound to "*:port:hostname"; port 36016 with an empty host name
        /// gives "*:36016:". It then points the site's application defaults and every existing
        /// application at the named pool before committing.
        /// </summary>
        private static void CreateIISWebsite(string websiteName, string hostname, string phyPath, string appPool, string portnumber)
        {
            using (ServerManager iisManager = new ServerManager())
            {
                iisManager.Sites.Add(websiteName, "http", "*:" + portnumber + ":" + hostname, phyPath);
                iisManager.Sites[websiteName].ApplicationDefaults.ApplicationPoolName = appPool;
                foreach (Microsoft.Web.Administration.Application app in iisManager.Sites[websiteName].Applications)
                {
                    app.ApplicationPoolName = appPool;
                }
                iisManager.CommitChanges();
            }
        }

        /// <summary>
        /// Registers the cash drawer executable as a Windows service with delayed automatic start,
        /// then starts it. ExeShortcutPath is joined directly to the file name, so it has to end
        /// with a path separator. Exceptions from either command are shown in a message box.
        /// </summary>
        private void CashDrawerServiceExeRun()
        {
            try
            {
                string strPath = Setting.ExeShortcutPath;

                string strArguments = @"SC CREATE CashDrawerService binpath= """ + strPath + @"CashDrawerService.exe"" start=delayed-auto displayname=CashDrawerService";

                CommonFunctions.ExecuteCommand(strArguments, false);

                string slaunchCommand = @"net start CashDrawerService";

                CommonFunctions.ExecuteCommand(slaunchCommand, false);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Stops the cash drawer service and then deletes it, using the same service name that
        /// CashDrawerServiceExeRun creates.
        /// </summary>
        private void CashDrawerServiceExeStop()
        {
            try
            {
                string sStopService = "net stop CashDrawerService";

                string sDeleteService = "SC DELETE CashDrawerService";

                CommonFunctions.ExecuteCommand(sStopService, false);
                CommonFunctions.ExecuteCommand(sDeleteService, false);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Follows the same pattern as the cash drawer service, registering the swipe executable in
        /// ExeShortcutPath under the name CreditCardSwipeService.
        /// </summary>
        private void CreditCardSwipeExeRun()
        {
            try
            {
                string strPath = Setting.ExeShortcutPath;

                string strArguments = @"SC CREATE CreditCardSwipeService binpath= """ + strPath + @"TelsalioSwipeService.exe"" start=delayed-auto displayname=CreditCardSwipeService";

                CommonFunctions.ExecuteCommand(strArguments, false);

                string slaunchCommand = @"net start CreditCardSwipeService";

                CommonFunctions.ExecuteCommand(slaunchCommand, false);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Stops and then deletes CreditCardSwipeService, the name given to it by
        /// CreditCardSwipeExeRun.
        /// </summary>
        private void CreditCardSwipeExeStop()
        {
            try
            {
                string sStopService = "net stop CreditCardSwipeService";

                string sDeleteService = "SC DELETE CreditCardSwipeService";

                CommonFunctions.ExecuteCommand(sStopService, false);
                CommonFunctions.ExecuteCommand(sDeleteService, false);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Clear and reload the printer combo box
        /// </summary>
        private void LoadPrinterNameComboBox()
        {
            GetPrinters();

            _cmbPrinterName.Items.Clear();
            // None always comes first so the printer can be cleared; SaveData stores it as an
            // empty string.
            _cmbPrinterName.Items.Add("None");
            foreach (var sPrinter in _thermalPrinters)
            {
                _cmbPrinterName.Items.Add(sPrinter);
            }

            // The stored name is selected directly, and an empty or whitespace value selects None.
            _receiptPrinter = RegistryHelper.ReadRegKey(RegistryHelper.RegKey.ReceiptPrinter);

            if (string.IsNullOrWhiteSpace(_receiptPrinter))
            {
                _cmbPrinterName.SelectedItem = "None";
            }
            else
            {
                _cmbPrinterName.SelectedItem = _receiptPrinter;
            }
        }

        /// <summary>
        /// Populate printers. Every installed printer is added to both the thermal printers and the list of all printers.
        /// </summary>
        private void GetPrinters()
        {
            _thermalPrinters.Clear();
            _allPrinters.Clear();

            // Find installed printers and make a list of all printers
            foreach (string sPrinter in PrinterSettings.InstalledPrinters)
            {
                _thermalPrinters.Add(sPrinter);

                // _allPrinters skips repeated names, while _thermalPrinters takes every name as
                // listed.
                if (!_allPrinters.Contains(sPrinter))
                {
                    _allPrinters.Add(sPrinter);
                }
            }
        }

        /// <summary>
        /// Select text to show in the combo box from the value saved in the registry for printer receipt copies
        /// </summary>
        private void LoadPrinterReceiptCopies()
        {
            int nPrinterCopies = 1;
            // Only 1 or 2 copies are accepted: "2" selects 2, while "5", "0" or a missing value
            // select 1.
            if (!Int32.TryParse(RegistryHelper.ReadRegKey(RegistryHelper.RegKey.ReceiptCopies), out nPrinterCopies) || nPrinterCopies < 1 || nPrinterCopies > 2)
            {
                nPrinterCopies = 1;
            }

            _cmbPrinterCopies.SelectedValue = nPrinterCopies.ToString();
        }

        /// <summary>
        /// Select text to show in the text box from the value saved in the registry for receipt footer
        /// </summary>
        private void LoadReceiptFooter()
        {
            _txtReceiptFooter.Text = RegistryHelper.ReadRegKey(RegistryHelper.RegKey.ReceiptFooter);
        }

        /// <summary>
        /// Printers are reloaded each time the list opens, so one installed while the window is
        /// open appears. A message is shown when none are found.
        /// </summary>
        private void _cmbPrinterName_Opened(object sender, EventArgs e)
        {
            LoadPrinterNameComboBox();
            if (_thermalPrinters == null || _thermalPrinters.Count == 0)
            {
                MessageBox.Show("There are no thermal printers detected.");
            }
        }

        private void _cmbPrinterCopies_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_bInitializing)
            {
                return;
            }

            _btnSave.IsEnabled = _bIsAdmin;
        }

        private void _btnPrintTest_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string strUrl = @"http://localhost:36016/api/CashDrawer/PrintTest";
                string strIP = RegistryHelper.ReadRegKey(RegistryHelper.RegKey.IP);
                string strPort = RegistryHelper.ReadRegKey(RegistryHelper.RegKey.Port);
                if (!string.IsNullOrWhiteSpace(strIP) && !string.IsNullOrWhiteSpace(strPort))
                {
                    strUrl = string.Format(@"http://{0}:{1}/api/CashDrawer/PrintTest", strIP, strPort);
                }

                var request = (HttpWebRequest)WebRequest.Create(strUrl);

                request.ContentType = "application/json; charset=utf-8";
                request.Method = "POST";
                request.Accept = "application/json; charset=utf-8";

                using (var streamWriter = new StreamWriter(request.GetRequestStream()))
                {
                    // The body is a JSON object with one key, "e", holding the value from
                    // GetPermission, which may be null.
                    var json = new Dictionary<string, string> { { "e", GetPermission() } };
                    JavaScriptSerializer js = new JavaScriptSerializer();
                    streamWriter.Write(js.Serialize(json));
                    streamWriter.Flush();
                    streamWriter.Close();

                    // The response is read only after the request body is flushed and closed. A
                    // success value of false shows the returned error, while network or parse
                    // failures land in the catch.
                    var httpResponse = (HttpWebResponse)request.GetResponse();
                    using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
                    {
                        var result = streamReader.ReadToEnd();
                        Response printResponse = js.Deserialize<Response>(result);
                        if (!printResponse.success)
                        {
                            MessageBox.Show("Failed to print test with error: " + printResponse.error);
                        }
                    }
                }
            }
            catch (Exception ec)
            {
                MessageBox.Show("Failed to print test with error: " + ec.Message);
            }
        }

        private void _txtReceiptFooter_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (_bInitializing)
            {
                return;
            }

            _btnSave.IsEnabled = _bIsAdmin;
        }

        /// <summary>
        /// Reads the cash drawer permission file line by line and returns the first field of the
        /// first line containing a comma; "x,y" yields "x". Lines without a comma are skipped, and
        /// null is returned when none qualifies or the file is empty. A missing file throws to the
        /// caller.
        /// </summary>
        private string GetPermission()
        {
            using (var reader = File.OpenText(SharedLibrary.Setting.CashDrawerPermissionFilePath))
            {
                string fileText = string.Empty;
                while ((fileText = reader.ReadLine()) != null)
                {
                    string[] stringSeparators = new string[] { "," };
                    string[] fields = fileText.Split(stringSeparators, StringSplitOptions.None);
                    // StringSplitOptions.None keeps empty fields, so a line ",y" counts and
                    // returns an empty string.
                    if (fields.Length >= 2)
                    {
                        return fields[0];
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// A shared selection handler that only marks the settings as changed.
        /// </summary>
        private void _cmbSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_bInitializing)
            {
                return;
            }

            _btnSave.IsEnabled = _bIsAdmin;
        }

        /// <summary>
        /// Reloads the readers each time the list opens, without applying the source's selected
        /// reader.
        /// </summary>
        private void _cmbFingerPrintReader_Opened(object sender, EventArgs e)
        {
            LoadFingerPrintReaders(setSelection: false);
        }

        /// <summary>
        /// Covers three cases. If biometrics is on and the combo is enabled, a new reader source is
        /// created and bound. If biometrics is on but the combo is disabled, only the combo is
        /// enabled, and the list loads when it is next opened. If biometrics is off, the combo is
        /// disabled and shows a single Disabled item.
        /// </summary>
        private void LoadFingerPrintReaders(bool setSelection = false)
        {
            if (_ChkBiometrics.IsChecked == true)
            {
                if (_cmbFingerPrintReader.IsEnabled)
                {
                    _fingerprint = new FPReader();
                    _cmbFingerPrintReader.ItemsSource = _fingerprint.Readers;
                    // The display path walks each item's Value down to the reader's product name,
                    // while Key is the value saved to and compared with the registry.
                    _cmbFingerPrintReader.DisplayMemberPath = "Value.Description.Id.ProductName";
                    _cmbFingerPrintReader.SelectedValuePath = "Key";

                    if (setSelection)
                    {
                        _cmbFingerPrintReader.SelectedValue = _fingerprint.selectedReader;
                    }
                }
                else
                {
                    _cmbFingerPrintReader.IsEnabled = true;
                }
            }
            else
            {
                _cmbFingerPrintReader.IsEnabled = false;
                // Replacing the items with a single Disabled entry also drops any earlier reader
                // source from the list.
                _cmbFingerPrintReader.ItemsSource = new List<string> { "Disabled" };
            }
        }

        /// <summary>
        /// Handles user changes to the Utility API box by setting all five service-backed device
        /// boxes to match it. When ToggleControls sets this box, _isBubble is true and the cascade
        /// is skipped; otherwise, checking the first device would check all the others.
        /// </summary>
        private void _ChkUtilityAPI_Checked(object sender, RoutedEventArgs e)
        {
            if (_bInitializing)
            {
                return;
            }

            _btnSave.IsEnabled = _bIsAdmin;
            if (!_isBubble)
            {
                if (_ChkUtilityAPI.IsChecked == true)
                {
                    _ChkCreditCardSwiper.IsChecked = true;
                    _ChkBiometrics.IsChecked = true;
                    _ChkCashDrawer.IsChecked = true;
                    _ChkThermalPrinter.IsChecked = true;
                    _ChkSigPad.IsChecked = true;
                }
                else
                {
                    _ChkCreditCardSwiper.IsChecked = false;
                    _ChkBiometrics.IsChecked = false;
                    _ChkCashDrawer.IsChecked = false;
                    _ChkThermalPrinter.IsChecked = false;
                    _ChkSigPad.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// Keeps the second biometrics box in step. Setting a box to its current value raises no
        /// Checked event, so the pair does not loop.
        /// </summary>
        private void _ChkBiometrics_Checked(object sender, RoutedEventArgs e)
        {
            if (_bInitializing)
            {
                return;
            }

            _btnSave.IsEnabled = _bIsAdmin;
            _ChkBiometrics1.IsChecked = _ChkBiometrics.IsChecked;
            ToggleControls();
        }

        private void _ChkThermalPrinter_Checked(object sender, RoutedEventArgs e)
        {
            if (_bInitializing)
            {
                return;
            }

            _btnSave.IsEnabled = _bIsAdmin;
            _ChkThermalPrinter1.IsChecked = _ChkThermalPrinter.IsChecked;
            ToggleControls();
        }

        private void _ChkCashDrawer_Checked(object sender, RoutedEventArgs e)
        {
            if (_bInitializing)
            {
                return;
            }

            _btnSave.IsEnabled = _bIsAdmin;
            _ChkCashDrawer1.IsChecked = _ChkCashDrawer.IsChecked;
            ToggleControls();
        }

        /// <summary>
        /// Copies the mirror box back to the main box, whose handler then applies the
        /// _bInitializing check, enables Save and calls ToggleControls.
        /// </summary>
        private void _ChkBiometrics1_Checked(object sender, RoutedEventArgs e)
        {
            _ChkBiometrics.IsChecked = _ChkBiometrics1.IsChecked;
        }

        private void _ChkThermalPrinter1_Checked(object sender, RoutedEventArgs e)
        {
            _ChkThermalPrinter.IsChecked = _ChkThermalPrinter1.IsChecked;
        }

        /// <summary>
        /// The signature pad has no mirror box, so only Save and the dependent controls change.
        /// </summary>
        private void _ChkSigPad_Checked(object sender, RoutedEventArgs e)
        {
            if (_bInitializing)
            {
                return;
            }

            _btnSave.IsEnabled = _bIsAdmin;
            ToggleControls();
        }

        private void _ChkCashDrawer1_Checked(object sender, RoutedEventArgs e)
        {
            _ChkCashDrawer.IsChecked = _ChkCashDrawer1.IsChecked;
        }

        /// <summary>
        /// Enables each device's dependent controls from its box. The thermal printer controls the
        /// printer name, copies, footer and test button. The cash drawer controls the drawer name,
        /// IP, port, vendor ID and product ID, and biometrics controls the reader list. The Utility
        /// API box is then set to whether any of the five devices is on.
        /// </summary>
        private void ToggleControls()
        {
            if (_ChkThermalPrinter.IsChecked == false)
            {
                _cmbPrinterName.IsEnabled = false;
                _cmbPrinterCopies.IsEnabled = false;
                _txtReceiptFooter.IsEnabled = false;
                _btnPrintTest.IsEnabled = false;
            }
            else
            {
                _cmbPrinterName.IsEnabled = true;
                _cmbPrinterCopies.IsEnabled = true;
                _txtReceiptFooter.IsEnabled = true;
                _btnPrintTest.IsEnabled = true;
            }

            if (_ChkCashDrawer.IsChecked == false)
            {
                _txtDrawerName.IsEnabled = false;
                _txtIP.IsEnabled = false;
                _txtPort.IsEnabled = false;
                _txtVendorID.IsEnabled = false;
                _txtProductID.IsEnabled = false;
            }
            else
            {
                _txtDrawerName.IsEnabled = true;
                _txtIP.IsEnabled = true;
                _txtPort.IsEnabled = true;
                _txtVendorID.IsEnabled = true;
                _txtProductID.IsEnabled = true;
            }

            if (_ChkBiometrics.IsChecked == false)
            {
                _cmbFingerPrintReader.IsEnabled = false;
            }
            else
            {
                _cmbFingerPrintReader.IsEnabled = true;
            }

            // _isBubble stays true only while the Utility API box is set here, so its handler
            // skips the cascade.
            _isBubble = true;
            if (_ChkCreditCardSwiper.IsChecked == true || _ChkBiometrics.IsChecked == true || _ChkCashDrawer.IsChecked == true || _ChkThermalPrinter.IsChecked == true || _ChkSigPad.IsChecked == true)
            {
                _ChkUtilityAPI.IsChecked = true;
            }
            else
            {
                _ChkUtilityAPI.IsChecked = false;
            }
            _isBubble = false;
        }

        /// <summary>
        /// Clears the stored login, club and secret values and turns the cash drawer flag off, so
        /// Window_Loaded sends the next start to the login window.
        /// </summary>
        private void _btnSignOut_Click(object sender, RoutedEventArgs e)
        {
            RegistryHelper.WriteRegKey(RegistryHelper.RegKey.User, string.Empty);
            RegistryHelper.WriteRegKey(RegistryHelper.RegKey.ClubNum, string.Empty);
            RegistryHelper.WriteRegKey(RegistryHelper.RegKey.ClubName, string.Empty);
            RegistryHelper.WriteRegKey(RegistryHelper.RegKey.CashDrawer, "0");
            RegistryHelper.WriteRegKey(RegistryHelper.RegKey.SecretKey, string.Empty);
            RegistryHelper.WriteRegKey(RegistryHelper.RegKey.ClubCashDrawerID, string.Empty);

            Login lgn = new Login(null);
            lgn.Show();
            this.Hide();
        }

        /// <summary>
        /// Shows or hides the wait popup and then lets the dispatcher render at once, because the
        /// callers go on to block the UI thread.
        /// </summary>
        private void PleaseWaitToggle(bool show = false)
        {
            if (show == true)
            {
                PleaseWaitPopup.Visibility = Visibility.Visible;
            }
            else
            {
                PleaseWaitPopup.Visibility = Visibility.Hidden;
            }
            AllowUIToUpdate();
        }

        /// <summary>
        /// Pushes a nested dispatcher frame that a Render-priority callback ends, so queued work at
        /// Render priority or above, including layout and drawing, runs before control returns.
        /// </summary>
        private void AllowUIToUpdate()
        {
            DispatcherFrame frame = new DispatcherFrame();
            System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Render, (System.Windows.Threading.DispatcherOperationCallback)delegate (object parameter)
            {
                frame.Continue = false;
                return null;
            }, null);

            // PushFrame returns once the callback clears Continue, after the pending render work
            // has run.
            System.Windows.Threading.Dispatcher.PushFrame(frame);
        }
    }
}
