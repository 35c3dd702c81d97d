/*
 * Recognises reads from a keyboard-wedge barcode scanner or door controller within the global key
 * stream and turns each read into one scan event. UserActivityHook delivers every key as KeyDown.
 * For plain key-down messages it then also raises KeyPress for the same key. MyKeyDown appends
 * each accepted key's text to a rolling buffer, detects the left-Alt then F12 (hand scanner) or
 * F11 (door controller) prefix and the Enter terminator, and extracts the code between them.
 * MyKeyPress then sees both flags set, resets them, drops a quick repeat of the same code and
 * raises OnScan, marshalled to the owner window's dispatcher when one was given. Start must be
 * called before any keys arrive.
 */
using System;
using System.Windows.Threading;
using System.Windows;
using System.Windows.Forms;
using BarcodeScannerWPF.Custom;

using SharedLibrary.Log4Net;
using SharedLibrary;
using System.Timers;
using System.Collections.Concurrent;

namespace BarcodeScannerWPF.Custom
{
    /// <summary>
    /// Scanner that is connected to a Keyboard Wedge Barcode scanner type.
    /// This component hooks into the keyboard, filters out scanner keystrokes from user keystrokes
    /// and throws an event when the scanning is done
    /// Can be used by any application that needs to wait for scan and take some action when a scan happens.
    /// Th Scanner Digits are not validated
    /// Need reference to UserActivityHook for handling mouse and keyboard events
    /// </summary>
    public class KeyboardWedgeScanner : IHandler
    {
        /// <summary>
        /// This delegate is called when a scan is complete. 
        /// Note: Retrieve the scan digits using the ScannedDigits property
        /// </summary>
        public event ScannerEventHandler OnScan;

        /// <summary>
        /// Delegate for listening to exceptions when calling Start()
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public delegate void KeyboardWedgeScannerExceptionHandler(object sender, Exception e);
        public event KeyboardWedgeScannerExceptionHandler Exception;
        /// <summary>
        /// Argument array reused for every BeginInvoke call; it holds the sender and the event
        /// arguments in the order the handler delegates expect.
        /// </summary>
        private object[] aObj;

        #region Private Members
        // The control that was passed in the constructor - the owner of this scanner.
        // Assumed to be the main window.
        // When the event needs to be fired, this window is used to marshal the call to its 
        // thread (if need be) so that the event handler can execute in the main window's thread.

        // Changed control to window since a control in WPF 
        // is a WindowsFormsHost control - not a WPF object
        private Window m_ctrlScanner;

        // Scanner characters are intercepted by this object
        private UserActivityHook m_ActHook;

        /// <summary>
        /// Stores the scanned digits
        /// </summary>
        private string m_strScannedDigits = "";

        /// <summary>
        /// Inidcates whether the scanner start indicator has been spotted.
        /// </summary>
        private bool m_bHeaderSequenceFound = false;

        /// <summary>
        /// Indicates whether the scanner has finished sending the digits.
        /// </summary>
        private bool m_bTrailerSequenceFound = false;

        /// <summary>
        /// Will be true if the scanner sequence was handled by KeyDown event
        /// </summary>
        private bool m_bHandled = false;

        /// <summary>
        /// Set to HandScanner or DoorScanner when a prefix is matched; it picks the prefix
        /// GetDataFromBuffer searches for and is reported as ScannerUsed.
        /// </summary>
        string m_strScannerName = string.Empty;

        private ILogService logService = new FileLogService(typeof(KeyboardWedgeScanner));

        // Pre, Post ambles for identifying/terminating scanned digits - scanner
        private const string m_strPrePreAmble = "LMenu";
        /// <summary>
        /// Markers are key names as KeysConverter writes them, joined together, so this matches the
        /// left Alt key followed by F12.
        /// </summary>
        private const string m_strPreambleScanner = "LMenuF12";
        /// <summary>
        /// MyKeyDown writes Keys.Return into the buffer under exactly this name, so the hand and
        /// door terminators are matched the same way.
        /// </summary>
        private const string m_strPostambleScanner = "Enter";

        private int m_nPreambleScanner = m_strPreambleScanner.Length;
        private int m_nPostambleScanner = m_strPostambleScanner.Length;

        // Pre, Post ambles for identifying/terminating scanned digits - door controller
        private const string m_strPreambleDoorCtrl = "LMenuF11";
        private const string m_strPostambleDoorCtrl = "Enter";

        private int m_nPreambleDoorCtrl = m_strPreambleDoorCtrl.Length;
        private int m_nPostambleDoorCtrl = m_strPostambleDoorCtrl.Length;

        // Help ID
        private const string m_strHelp = "F1";

        /// <summary>
        /// Rolling text of recent accepted keys, each appended as its converter name (for example
        /// "LMenu", "F12", "A"); it is read and written only under the lock on m_Type.
        /// </summary>
        private string m_strKeyboardBuffer = string.Empty;
        /// <summary>
        /// Length above which MyKeyDown trims the buffer; see the trimming step there.
        /// </summary>
        private int m_nBufferSize = 60;

        /// <summary>
        /// Converts keys to their string equivalents
        /// </summary>
        private KeysConverter m_KeysConverter = new KeysConverter();

        /// <summary>
        /// Lock object for the buffer and the digits; a Type object is shared by every instance, so
        /// all scanners in the process serialise on it.
        /// </summary>
        private Type m_Type = typeof(KeyboardWedgeScanner);

        /// <summary>
        /// Using this to pause the processing of the next scan until it reaches the pause time
        /// </summary>
        private DateTime _dtPauseTillNextScan = new DateTime(2000, 1, 1);

        /// <summary>
        /// No point pausing the processing if it's the same as the last scan (stops new users triggering an event)
        /// </summary>
        private string _strLastScannedDigits = string.Empty;

        #endregion

        #region public methods

        /// <summary>
        /// Scanner names reported in ScanEventArgs.ScannerUsed, so subscribers can compare against
        /// these constants.
        /// </summary>
        public const string HandScanner = "HandScanner";
        public const string DoorScanner = "DoorScanner1";

        /// <summary>
        /// Will be true while a scanner sequence is being handled
        /// </summary>
        public bool Handled
        {
            // True from a matched prefix until MyKeyPress completes the read.
            get
            {
                return m_bHandled;
            }
        }

        /// <summary>
        /// Constructor allows the owner window to be passed to the component.
        /// This can be null.
        /// </summary>
        /// <param name="ScannerControl"></param>
        /// 
        public KeyboardWedgeScanner(Window ScannerControl)
        {
            // May be null, in which case OnScan and Exception are raised directly on the hook's
            // thread.
            m_ctrlScanner = ScannerControl;

            // The hook is created here but not installed until Start is called.
            m_ActHook = new UserActivityHook(this);


            // The hook raises KeyDown before KeyPress for the same keystroke, so MyKeyPress always
            // sees the state MyKeyDown left for that key.
            m_ActHook.KeyDown += new System.Windows.Forms.KeyEventHandler(MyKeyDown);
            m_ActHook.KeyPress += new System.Windows.Forms.KeyPressEventHandler(MyKeyPress);
            m_ActHook.Exception += new UserActivityHook.UserActivityHookExceptionHandler(UserActivityHookExceptionHandler);
        }

        /// <summary>
        /// Parameterless constructor for use in auto generated event wiring
        /// </summary>
        public KeyboardWedgeScanner()
        {
            // No owner window is set, so m_ctrlScanner stays null and events are raised
            // synchronously on the hook thread.
            m_ActHook = new UserActivityHook(this);

            m_ActHook.KeyDown += new System.Windows.Forms.KeyEventHandler(MyKeyDown);
            m_ActHook.KeyPress += new System.Windows.Forms.KeyPressEventHandler(MyKeyPress);
            m_ActHook.Exception += new UserActivityHook.UserActivityHookExceptionHandler(UserActivityHookExceptionHandler);
        }

        /// <summary>
        /// Needs to marshal this event over to the Scanner control for MTA/STA
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void UserActivityHookExceptionHandler(object sender, Exception e)
        {
            // If control and subscribers not null, marshal
            if (m_ctrlScanner != null && Exception != null)
            {
                // BeginInvoke queues the call on the window's thread, so subscribers run after
                // this method has returned.
                aObj = new Object[] { this, e };
                m_ctrlScanner.Dispatcher.BeginInvoke(Exception, aObj);
            }
            else
            {
                // No control, fire event directly
                Exception?.Invoke(this, e);
            }
        }

        #endregion


        #region private methods

        /// <summary>
        /// Looks out for space characters when a WmKeyDown message is received.
        /// The enter key cannot be intercepted as part of a WmKeyPress, this override 
        /// handles the enter key instead. It also handles F11 and F12
        /// The override is therefore not a translation of the WmKeyPress event body.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MyKeyDown(object sender, KeyEventArgs e)
        {
            // Numpad digits are mapped to top-row digits so both produce the same text in the
            // buffer.
            Keys key = TranslateKey(e.KeyData);

            // Only letters, digits, Enter, F11, F12, left Alt and F1 reach the buffer; all other
            // keys pass through untouched with e.Handled left false.
            if (FilterKeys(key) == true)
            {

                // Check for Scanner
                // m_bHandled will be true here. m_bHandled is reset to False when scanning is complete.
                // At this point Key is a character value (A-Z, 0-9)

                string strKey = (string)m_KeysConverter.ConvertTo(key, typeof(string));

                // The converter's text for Return is replaced by the terminator constant so that
                // EndsWith matches it exactly.
                if (key == Keys.Return)
                    strKey = m_strPostambleScanner;

                lock (this.m_Type)
                {

                    m_strKeyboardBuffer += strKey;

                    // Outside a read, once the buffer exceeds 60 characters, it is cleared if it holds
                    // no "LMenu". If the first "LMenu" appears later, the buffer is cut to start there.
                    // If the buffer already starts with "LMenu", its first 30 characters are dropped
                    // so an old prefix cannot keep the buffer growing. A read keeps its prefix until
                    // its Enter.
                    if (m_strKeyboardBuffer.Length > m_nBufferSize && !m_bHeaderSequenceFound)
                    {
                        int nStart = m_strKeyboardBuffer.IndexOf(m_strPrePreAmble);
                        if (nStart < 0)
                        {
                            m_strKeyboardBuffer = "";
                        }
                        else
                        {
                            if (nStart == 0)
                            {
                                m_strKeyboardBuffer = m_strKeyboardBuffer.Substring(m_nBufferSize / 2);
                            }
                            else
                            {
                                m_strKeyboardBuffer = m_strKeyboardBuffer.Substring(nStart);
                            }
                        }
                    }

                    // A prefix match throws away everything typed before it by resetting the
                    // buffer to the prefix alone, and restarts a read even if one was in progress.
                    if (m_strKeyboardBuffer.EndsWith(m_strPreambleScanner) == true)
                    {
                        m_bTrailerSequenceFound = false;
                        m_bHeaderSequenceFound = true;

                        // scanner type is set.
                        m_strScannerName = HandScanner;

                        m_strKeyboardBuffer = m_strPreambleScanner;

                        // From here until MyKeyPress completes the read, every accepted key is
                        // marked handled, so the hook keeps it from other programs.
                        m_bHandled = true;
                    }
                    else if (m_strKeyboardBuffer.EndsWith(m_strPreambleDoorCtrl) == true)
                    {
                        m_bTrailerSequenceFound = false;
                        m_bHeaderSequenceFound = true;

                        // scanner type is set.
                        m_strScannerName = DoorScanner;

                        m_strKeyboardBuffer = m_strPreambleDoorCtrl;

                        m_bHandled = true;
                    }
                    else if (m_bHeaderSequenceFound == true && m_strKeyboardBuffer.EndsWith(m_strPostambleScanner) == true)
                    {
                        m_bTrailerSequenceFound = true;

                        if (m_strScannerName == HandScanner)
                        {
                            // Example: the buffer "LMenuF12ABCEnter" yields "ABC".
                            m_strScannedDigits = GetDataFromBuffer(m_strPreambleScanner, m_strPostambleScanner, m_strKeyboardBuffer);
                        }
                        else if (m_strScannerName == DoorScanner)
                        {
                            m_strScannedDigits = GetDataFromBuffer(m_strPreambleDoorCtrl, m_strPostambleDoorCtrl, m_strKeyboardBuffer);
                        }

                        // Clearing the buffer here means a following Enter cannot extract again
                        // from the same text.
                        m_strKeyboardBuffer = string.Empty;
                        m_bHandled = true;
                    }
                }

                // During a read this covers the prefix keys, the code keys and the Enter; the hook
                // then returns without passing the key on.
                e.Handled = m_bHandled;
            }
        }

        /// <summary>
        /// Looks out for enter characters when a WmKeyPress message is received.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MyKeyPress(object sender, KeyPressEventArgs e)
        {
            // m_bHandled will be true here. m_bHandled is reset to False when scanning is complete.
            // At this point Key is a character value (A-Z, 0-9)

            // Check for Scanner
            bool bHandled = false;

            // if the scanner is in use here
            // the m_bHeaderSequenceFound flag remains true until the scan is complete

            if (m_bHeaderSequenceFound == true && m_bTrailerSequenceFound == true)
            {
                // The read is complete. The flags are cleared before any early return so the next
                // prefix starts fresh, and m_bHandled is cleared so later keys pass through again.
                m_bHandled = false;
                bHandled = true;
                m_bHeaderSequenceFound = false;
                m_bTrailerSequenceFound = false;

                // fire scanned event only when there are scanned items.
                if (m_strScannedDigits == null || m_strScannedDigits.Length <= 0)
                {
                    // An empty code, for example a prefix followed at once by Enter, ends the read
                    // with no event and leaves the repeat window unchanged.
                    return;
                }

                // Repeat filter: the same code, compared ignoring case, is dropped if read again
                // before the window ends, and a dropped read does not extend the window. Example:
                // "ABC" at 0 s is raised, "abc" at 2 s is dropped and "ABC" at 4 s is raised.
                if (DateTime.UtcNow < _dtPauseTillNextScan && _strLastScannedDigits.Equals(m_strScannedDigits, StringComparison.InvariantCultureIgnoreCase))
                {
                    return;
                }

                // The three-second window starts even when OnScan has no subscribers.
                _dtPauseTillNextScan = DateTime.UtcNow.AddSeconds(3);
                _strLastScannedDigits = m_strScannedDigits;

                // throw the event that has subscribers
                if (OnScan != null)
                {
                    ScanEventArgs eArgs = null;
                    string tempScannedDigits = null;
                    string tempScanner = null;
                    // The digits are copied and cleared under the shared lock, so MyKeyDown cannot
                    // write a new code into them while the event arguments are built.
                    lock (this.m_Type)
                    {
                        // copy the scanned digits and clear those received during the scan
                        tempScanner = m_strScannerName;
                        // Surrounding white space is trimmed from the reported code.
                        tempScannedDigits = m_strScannedDigits.Trim();
                        m_strScannedDigits = "";
                    }
                    eArgs = new ScanEventArgs(tempScanner, tempScannedDigits);

                    // Marshal to the owner window's dispatcher so it works for both STA and MTA instances
                    if (m_ctrlScanner != null)
                    {
                        aObj = new Object[] { this, eArgs };
                        // Queued asynchronously on the owner window's thread, with this scanner as
                        // the sender.
                        m_ctrlScanner.Dispatcher.BeginInvoke(OnScan, aObj);
                    }
                    else
                    {
                        OnScan(this, eArgs);
                    }

                }

                // Reset scan buffer
                if (m_strScannedDigits.Length > 0)
                    m_strScannedDigits = "";
            }
            // True only on the keystroke that completes a read; the hook ORs it with the KeyDown
            // result.
            e.Handled = bHandled;
        }

        /// <summary>
        /// Takes the text between the last prefix and the last terminator, and returns empty if
        /// either is missing or nothing lies between them. Example: in "LMenuF12ABCEnter" the
        /// prefix is at 0, the code starts at 8 and the terminator is at 11, giving length 3 and
        /// "ABC".
        /// </summary>
        private string GetDataFromBuffer(string strPreamble, string strPostamble, string strBuffer)
        {
            int nStart = strBuffer.LastIndexOf(strPreamble);
            int nEnd = strBuffer.LastIndexOf(strPostamble);
            if (nStart < 0 || nEnd < 0)
            {
                return string.Empty;
            }

            int nDigitsStart = nStart + strPreamble.Length;
            int nLenDigits = nEnd - nDigitsStart;

            // Rejects a terminator at or before the end of the prefix; for example "LMenuF12Enter"
            // gives length 0.
            if (nDigitsStart < 0 || nLenDigits <= 0 || (nDigitsStart + nLenDigits) >= strBuffer.Length)
            {
                return string.Empty;
            }

            return strBuffer.Substring(nDigitsStart, nLenDigits);
        }

        /// <summary>
        /// Decides which keys take part in scan detection; MyKeyDown ignores every other key.
        /// </summary>
        private bool FilterKeys(Keys key)
        {
            switch (key)
            {
                case Keys.A:
                case Keys.B:
                case Keys.C:
                case Keys.D:
                case Keys.E:
                case Keys.F:
                case Keys.G:
                case Keys.H:
                case Keys.I:
                case Keys.J:
                case Keys.K:
                case Keys.L:
                case Keys.M:
                case Keys.N:
                case Keys.O:
                case Keys.P:
                case Keys.Q:
                case Keys.R:
                case Keys.S:
                case Keys.T:
                case Keys.U:
                case Keys.V:
                case Keys.W:
                case Keys.X:
                case Keys.Y:
                case Keys.Z:
                    {
                        return true;
                    }

                case Keys.D0:
                case Keys.D1:
                case Keys.D2:
                case Keys.D3:
                case Keys.D4:
                case Keys.D5:
                case Keys.D6:
                case Keys.D7:
                case Keys.D8:
                case Keys.D9:
                    {
                        return true;
                    }

                case Keys.Return:
                case Keys.F11:
                case Keys.F12:
                case Keys.LMenu:

                    {
                        return true;
                    }

                // F1 is accepted, so it is added to the buffer and, during a read, kept from other
                // programs like any other accepted key.
                case Keys.F1:
                    {
                        return true;
                    }

                default:
                    {
                        return false;
                    }
            }

        }

        /// <summary>
        /// Translates key presses.
        /// Cannot intercept the Enter key using WmKeyPress.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        private Keys TranslateKey(Keys key)
        {
            // Maps NumPad0 to NumPad9 onto D0 to D9 and returns every other key unchanged.
            switch (key)
            {
                case Keys.NumPad0:
                    {
                        return Keys.D0;
                    }
                case Keys.NumPad1:
                    {
                        return Keys.D1;
                    }
                case Keys.NumPad2:
                    {
                        return Keys.D2;
                    }
                case Keys.NumPad3:
                    {
                        return Keys.D3;
                    }
                case Keys.NumPad4:
                    {
                        return Keys.D4;
                    }
                case Keys.NumPad5:
                    {
                        return Keys.D5;
                    }
                case Keys.NumPad6:
                    {
                        return Keys.D6;
                    }
                case Keys.NumPad7:
                    {
                        return Keys.D7;
                    }
                case Keys.NumPad8:
                    {
                        return Keys.D8;
                    }
                case Keys.NumPad9:
                    {
                        return Keys.D9;
                    }
                default:
                    {
                        return key;
                    }
            }
        }

        /// <summary>
        /// Installs the global keyboard hook; no keys are seen before this call, and calling it
        /// again while a hook exists does nothing.
        /// </summary>
        public void Start()
        {
            m_ActHook.StartKeyBoard();
        }


        /// <summary>
        /// Should not be called from the dispatcher as a Unhook could be called once control is marshalled to dispatcher
        /// </summary>
        public void Stop()
        {
            // Removes the hook; a read in progress keeps its flags until the next prefix resets
            // them.
            m_ActHook.Stop();
        }
        #endregion

    }

}
