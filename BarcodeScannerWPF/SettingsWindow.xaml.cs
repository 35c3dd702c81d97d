/*
 * Loads the club name, club number and door-access settings from the registry through
 * RegistryHelper into the dialog's controls. Any edit enables the Save button, and only values
 * that differ from the registry are written back. The enabled state of Save is the single dirty
 * flag: every change handler sets it, and SaveData, the Close button and the Closing handler read
 * it to decide whether to write or prompt. _bInitializing keeps the handlers quiet until loading
 * has finished.
 */
using SharedLibrary;
using System;
using System.ComponentModel;
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;

namespace BarcodeScannerWPF
{
    /// <summary>
    /// Interaction logic for SettingsWindow.xaml
    /// </summary>
    public partial class SettingsWindow : Window
    {
        /// <summary>
        /// True from construction until Window_Loaded has filled the controls, so change events
        /// raised by setting their values are not taken as user edits.
        /// </summary>
        private bool _bInitializing = false;

        public SettingsWindow()
        {
            _bInitializing = true;
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            LoadData();
            // Cleared only after LoadData, so every value assigned while loading leaves Save
            // disabled.
            _bInitializing = false;
        }

        private void LoadData()
        {
            // The combo boxes are filled before their SelectedValue is set, because a value can
            // only select an item that already exists.
            LoadComPortComboBox();
            LoadSecondsComboBox();

            _txtClubName.Text = RegistryHelper.ReadRegKey(RegistryHelper.RegKey.ClubName);
            _txtClubNumber.Text = RegistryHelper.ReadRegKey(RegistryHelper.RegKey.ClubNum);

            string strIsDoorAccess = RegistryHelper.ReadRegKey(RegistryHelper.RegKey.DoorAccessEnabled);
            bool isDoorEnabled = false;
            // Anything bool.TryParse rejects, such as an empty value, counts as door access off.
            if (!bool.TryParse(strIsDoorAccess, out isDoorEnabled))
                isDoorEnabled = false;

            _cbEnableDoorAccess.IsChecked = isDoorEnabled;
            _cmbComPort.IsEnabled = isDoorEnabled;
            _cmbComPort.SelectedValue = RegistryHelper.ReadRegKey(RegistryHelper.RegKey.DoorAccessComPort);

            _cmbDoorTime.IsEnabled = isDoorEnabled;
            _cmbDoorTime.SelectedValue = RegistryHelper.ReadRegKey(RegistryHelper.RegKey.DoorAccessOpenSeconds);
        }

        private void LoadSecondsComboBox()
        {
            _cmbDoorTime.Items.Clear();
            // Offers 3 to 29 seconds; the bound is exclusive, so 30 is not listed.
            for (int iLoop = 3; iLoop < 30; iLoop++)
            {
                _cmbDoorTime.Items.Add(iLoop.ToString());
            }
        }

        private void LoadComPortComboBox()
        {
            _cmbComPort.Items.Clear();
            var ports = SerialPort.GetPortNames();
            // The empty first entry lets the user choose no port and matches an empty stored
            // value.
            _cmbComPort.Items.Add(string.Empty);
            foreach (string port in ports)
            {
                _cmbComPort.Items.Add(port);
            }
        }

        private void SaveData()
        {
            // Nothing is written unless an edit has enabled Save; each key is then written only if
            // its stored value differs from the control.
            if (_btnSave.IsEnabled)
            {
                if (RegistryHelper.ReadRegKey(RegistryHelper.RegKey.ClubName) != _txtClubName.Text)
                    RegistryHelper.WriteRegKey(RegistryHelper.RegKey.ClubName, _txtClubName.Text);
                if (RegistryHelper.ReadRegKey(RegistryHelper.RegKey.ClubNum) != _txtClubNumber.Text)
                    RegistryHelper.WriteRegKey(RegistryHelper.RegKey.ClubNum, _txtClubNumber.Text);

                // Compared ignoring case, so a stored "true" is not rewritten as the "True" that
                // the nullable bool formats to.
                if (!RegistryHelper.ReadRegKey(RegistryHelper.RegKey.DoorAccessEnabled).Equals(_cbEnableDoorAccess.IsChecked.ToString(), StringComparison.InvariantCultureIgnoreCase))
                    RegistryHelper.WriteRegKey(RegistryHelper.RegKey.DoorAccessEnabled, _cbEnableDoorAccess.IsChecked.ToString());
                if (RegistryHelper.ReadRegKey(RegistryHelper.RegKey.DoorAccessComPort) != _cmbComPort.Text)
                    RegistryHelper.WriteRegKey(RegistryHelper.RegKey.DoorAccessComPort, _cmbComPort.Text);
                if (RegistryHelper.ReadRegKey(RegistryHelper.RegKey.DoorAccessOpenSeconds) != _cmbDoorTime.Text)
                    RegistryHelper.WriteRegKey(RegistryHelper.RegKey.DoorAccessOpenSeconds, _cmbDoorTime.Text);

                // Clearing the flag stops Window_Closing from prompting again when the window
                // closes after a save.
                _btnSave.IsEnabled = false;
            }
        }

        private void _btnSave_Click(object sender, RoutedEventArgs e)
        {
            SaveData();
            this.Close();
        }

        private void _btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Yes saves and No discards; both clear the Save flag before Close, so Window_Closing
            // does not repeat the prompt. Cancel returns and keeps the dialog open.
            if (_btnSave.IsEnabled)
            {
                var result = MessageBox.Show("Settings have changed, do you wish to save?", "Changed Settings", MessageBoxButton.YesNoCancel, MessageBoxImage.Question, MessageBoxResult.Cancel);
                if (result == MessageBoxResult.Cancel)
                    return;
                else if (result == MessageBoxResult.Yes)
                    SaveData();
                else if (result == MessageBoxResult.No)
                    _btnSave.IsEnabled = false;
            }
            this.Close();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Reached when the window closes by other means, such as the title bar; No lets the
            // close go ahead without saving.
            if (_btnSave.IsEnabled)
            {
                var result = MessageBox.Show("Settings have changed, do you wish to save?", "Changed Settings", MessageBoxButton.YesNoCancel, MessageBoxImage.Question, MessageBoxResult.Cancel);
                if (result == MessageBoxResult.Cancel)
                {
                    // Cancelling the event keeps the dialog open with its edits.
                    e.Cancel = true;
                    return;
                }
                else if (result == MessageBoxResult.Yes)
                    SaveData();
            }
        }

        private void _txtClubName_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (_bInitializing)
                return;

            _btnSave.IsEnabled = true;
        }

        private void _txtClubNumber_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (_bInitializing)
                return;

            _btnSave.IsEnabled = true;
        }

        private void _cbEnableDoorAccess_Checked(object sender, RoutedEventArgs e)
        {
            if (_bInitializing)
                return;

            // Both combo boxes follow the check box and stay editable only while door access is
            // on.
            _cmbComPort.IsEnabled = (bool)_cbEnableDoorAccess.IsChecked;
            _cmbDoorTime.IsEnabled = (bool)_cbEnableDoorAccess.IsChecked;
            _btnSave.IsEnabled = true;
        }

        private void _cbEnableDoorAccess_Unchecked(object sender, RoutedEventArgs e)
        {
            if (_bInitializing)
                return;

            _cmbComPort.IsEnabled = (bool)_cbEnableDoorAccess.IsChecked;
            _cmbDoorTime.IsEnabled = (bool)_cbEnableDoorAccess.IsChecked;
            _btnSave.IsEnabled = true;
        }

        private void _cmbComPort_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_bInitializing)
                return;

            _btnSave.IsEnabled = true;
        }

        private void _cmbDoorTime_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_bInitializing)
                return;

            _btnSave.IsEnabled = true;
        }
    }
}
