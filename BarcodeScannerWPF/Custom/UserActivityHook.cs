/*
 * Installs a system-wide low-level keyboard hook and turns each hooked key message into Windows
 * Forms KeyDown, KeyPress and KeyUp events. StartKeyBoard registers KeyboardHookProc with Windows.
 * For each key message the procedure reads the native key record and raises the events. It then
 * blocks the key if any handler set Handled, or passes it to the next hook. The hook handle is
 * static, so all instances share one hook, and Stop or the finalizer of any instance removes it.
 * Exceptions from handlers are caught inside the callback and raised through the Exception event
 * instead.
 */
using System;

namespace BarcodeScannerWPF.Custom
{
    using System.Windows.Forms;
    using System.Runtime.InteropServices;

    /// <summary>
    /// A class that manages a global low level keyboard hook
    /// (http://msdn.microsoft.com/library/default.asp?url=/library/en-us/winui/winui/windowsuserinterface/windowing/hooks/hookreference/hookfunctions/setwindowshookex.asp)
    /// </summary>
    /// <remarks>
    /// Usage:
    /// 1. Add a reference to this class
    /// 2. Register to the events exposed by this class (e.g. KeyDown)
    /// </remarks>
    public class UserActivityHook
    {

        private IHandler handler;

        #region Windows structure definitions

        /// <summary>
        /// The POINT structure defines the x- and y- coordinates of a point. 
        /// </summary>
        /// <remarks>
        /// 
        /// 
        /// Minimum supported client Windows 2000 Professional
        /// Minimum supported server  Windows 2000 Server
        /// </remarks>
#pragma warning disable CS3008 // Identifier is not CLS-compliant
        [StructLayout(LayoutKind.Sequential)]

        public class POINT
        {
            public int x;
            public int y;
        }

        // should be public to be used in MouseHookStruct

        /// <summary>
        /// The MOUSEHOOKSTRUCT structure contains information about a mouse event passed to a WH_MOUSE hook procedure, MouseProc. 
        /// </summary>
        /// <remarks>
        /// Minimum supported client Windows XP, Windows 2000 Professional
        /// Minimum supported server Windows Server 2003, Windows 2000 Server
        /// </remarks>
        [StructLayout(LayoutKind.Sequential)]
        public class MouseHookStruct
        {
            public POINT pt;
            public int hwnd;
            public int wHitTestCode;
            public int dwExtraInfo;
        }


        /// <summary>
        /// The KBDLLHOOKSTRUCT structure contains information about a low-level keyboard input event. 
        /// </summary>
        /// <remarks>
        /// Minimum supported client Windows XP, Windows 2000 Professional
        /// Minimum supported server Windows Server 2003, Windows 2000 Server
        /// </remarks>
        [StructLayout(LayoutKind.Sequential)]
        public class KeyboardHookStruct
        {
            /// <summary>
            /// Fields follow the native low-level keyboard record in order, so
            /// Marshal.PtrToStructure can copy it from lParam; only vkCode is read.
            /// </summary>
            public int vkCode;
            public int scanCode;
            public int flags;
            public int time;
            public int dwExtraInfo;
        }
#pragma warning restore CS3008 // Identifier is not CLS-compliant
        #endregion

        #region Windows function imports
        /// <summary>
        /// 
        /// (http://msdn.microsoft.com/library/default.asp?url=/library/en-us/winui/winui/windowsuserinterface/windowing/hooks/hookreference/hookfunctions/setwindowshookex.asp)
        /// </summary>
        /// <param name="idHook"></param>
        /// <param name="lpfn"></param>
        /// <param name="hInstance"></param>
        /// <param name="threadId"></param>
        /// <returns>If the function succeeds, the return value is the handle to the hook procedure.
        /// If the function fails, the return value is NULL. To get extended error information, call GetLastError</returns>
        [DllImport("user32.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int SetWindowsHookEx(
            int idHook,
            HookProc lpfn,
            IntPtr hInstance,
            int threadId);

        /// <summary>
        /// The UnhookWindowsHookEx function removes a hook procedure installed in a hook chain by the SetWindowsHookEx function. 
        /// (http://msdn.microsoft.com/library/default.asp?url=/library/en-us/winui/winui/windowsuserinterface/windowing/hooks/hookreference/hookfunctions/unhookwindowshookex.asp)
        /// </summary>
        /// <param name="idHook">Handle to the hook to be removed. This parameter is a hook handle obtained by a previous call to SetWindowsHookEx. </param>
        /// <returns>If the function succeeds, the return value is true.
        /// If the function fails, the return value is false. To get extended error information, call GetLastError.</returns>
        [DllImport("user32.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern bool UnhookWindowsHookEx(int idHook);

        
        /// <summary>
        /// The CallNextHookEx function passes the hook information to the next hook procedure in the current hook chain. 
        /// A hook procedure can call this function either before or after processing the hook information. 
        /// (http://msdn.microsoft.com/library/default.asp?url=/library/en-us/winui/winui/windowsuserinterface/windowing/hooks/hookreference/hookfunctions/callnexthookex.asp)
        /// </summary>
        /// <param name="idHook"></param>
        /// <param name="nCode"></param>
        /// <param name="wParam"></param>
        /// <param name="lParam"></param>
        /// <returns>If the function succeeds, the return value is the value returned by the next hook procedure in the chain.
        /// If the function fails, the return value is NULL. To get extended error information, call GetLastError. </returns>
        [DllImport("user32.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        public static extern int CallNextHookEx(
            int idHook,
            int nCode,
            int wParam,
            IntPtr lParam);
        #endregion


        #region Windows constants

        //
        // idHook Constants
        //

        public const int WH_KEYBOARD_LL = 13;


        //
        // hook message
        // 
        // Mouse
        private const int WM_MOUSEMOVE = 0x200;
        private const int WM_LBUTTONDOWN = 0x201;
        private const int WM_RBUTTONDOWN = 0x204;
        private const int WM_MBUTTONDOWN = 0x207;
        private const int WM_LBUTTONUP = 0x202;
        private const int WM_RBUTTONUP = 0x205;
        private const int WM_MBUTTONUP = 0x208;
        private const int WM_LBUTTONDBLCLK = 0x203;
        private const int WM_RBUTTONDBLCLK = 0x206;
        private const int WM_MBUTTONDBLCLK = 0x209;
        // Keyboard

        private const int WM_KEYDOWN = 0x100;
        private const int WM_KEYUP = 0x101;
        /// <summary>
        /// System key messages arrive instead of plain ones while Alt is held or for F10, so
        /// KeyDown covers both kinds but KeyPress covers only the plain one.
        /// </summary>
        private const int WM_SYSKEYDOWN = 0x104;
        private const int WM_SYSKEYUP = 0x105;

        #endregion

        #region Events

        /// <summary>
        /// If any subscriber sets Handled, the key is not passed on to later hooks or to the target
        /// window.
        /// </summary>
        public event KeyEventHandler KeyDown;
        public event KeyPressEventHandler KeyPress;
        public event KeyEventHandler KeyUp;

        //
        // Hook to manage 
        private static int hKeyboardHook = 0;



        //
        // Procedure called when the hook level keyboard 
        private HookProc KeyboardHookProcedure;
        //

        public UserActivityHook(IHandler Handler)
        {
            handler = Handler;
        }

        /// <summary>
        /// The finalizer removes the shared hook if this instance installed it.
        /// </summary>
        ~UserActivityHook()
        {
            Stop();
        }

        /// <summary>
        /// Signature of the low level keyboard hook procedure
        /// </summary>
        public delegate int HookProc(int nCode, int wParam, IntPtr lParam);

        /// <summary>
        /// Delegate for listening to exceptions when calling Start()
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public delegate void UserActivityHookExceptionHandler(object sender, Exception e);
        /// <summary>
        /// Raised on the hook's thread with any exception thrown while a key was being handled.
        /// </summary>
        public event UserActivityHookExceptionHandler Exception;

        #endregion

        #region public methods

        /// <summary>
        /// Start hooking keyboard events
        /// </summary>
        public void StartKeyBoard()
        {
            // The static handle is zero only when no hook is installed, so repeat calls and other
            // instances do not add a second hook.
            if (hKeyboardHook == 0)
            {
                // Create an instance of HookProc.
                KeyboardHookProcedure = new HookProc(KeyboardHookProc);

                // A zero module handle and thread 0 install a low-level hook for all threads on
                // the desktop. Windows calls the procedure on this thread, which must run a
                // message loop. KeyboardHookProcedure keeps the delegate referenced while native
                // code can call it.
                hKeyboardHook = SetWindowsHookEx(
                        WH_KEYBOARD_LL,
                        KeyboardHookProcedure,
                        IntPtr.Zero,
                        0);
                //If SetWindowsHookEx fails.
                if (hKeyboardHook == 0)
                {

                    // After a failure the handle is still zero, so Stop makes no unhook call and a
                    // later StartKeyBoard tries again.
                    Stop();
                }
            }

        }



        /// <summary>
        /// Stop hooking keyboard events
        /// </summary>
        public void Stop()
        {
            bool keyboardRetVal = true;

            if (hKeyboardHook != 0 && KeyboardHookProcedure != null)
            {
                keyboardRetVal = UnhookWindowsHookEx(hKeyboardHook);
                // Resetting the shared handle lets StartKeyBoard install a new hook later.
                hKeyboardHook = 0;
            }
            // Only the instance whose procedure is installed removes the shared hook.
            KeyboardHookProcedure = null;


        }
        #endregion

        private int KeyboardHookProc(int nCode, Int32 wParam, IntPtr lParam)
        {
            bool bHandled = false;

            //Indicates if any of the underlying events set the e.Handled flag
            try
            {
                // A negative nCode goes straight to the next hook; the record is read only when at
                // least one event has a subscriber.
                if ((nCode >= 0) && (KeyDown != null || KeyUp != null || KeyPress != null))
                {
                    //Read the KBDLLHOOKSTRUCT structure from lParam 
                    KeyboardHookStruct MyKeyboardHookStruct = (KeyboardHookStruct)Marshal.PtrToStructure(lParam, typeof(KeyboardHookStruct));

                    // raise KeyDown 
                    if (KeyDown != null)
                    {
                        if ((wParam == WM_KEYDOWN) || (wParam == WM_SYSKEYDOWN))
                        {
                            Keys keyData = (Keys)MyKeyboardHookStruct.vkCode;
                            KeyEventArgs e = new KeyEventArgs(keyData);
                            KeyDown(this, e);
                            bHandled = bHandled | e.Handled;
                        }
                    }


                    // raise KeyPress 
                    if ((KeyPress != null) && (wParam == WM_KEYDOWN))
                    {
                        // KeyPress is raised only for plain key-down messages and always after
                        // KeyDown for the same key. Its character is the first character of the
                        // key's converter name (Keys.A gives 'A'), or a space if that name is
                        // empty.
                        Keys keyData = (Keys)MyKeyboardHookStruct.vkCode;
                        KeysConverter kc = new KeysConverter();
                        var text = (string)kc.ConvertTo(keyData, typeof(string));
                        char keyChar = ' ';
                        if (text.Length > 0)
                            keyChar = text.ToCharArray()[0];
                        KeyPressEventArgs e = new KeyPressEventArgs(keyChar);
                        KeyPress(this, e);
                        bHandled = bHandled | e.Handled;
                    }

                    // raise KeyUp 
                    if (KeyUp != null)
                    {
                        if ((wParam == WM_KEYUP) || (wParam == WM_SYSKEYUP))
                        {
                            Keys keyData = (Keys)MyKeyboardHookStruct.vkCode;
                            KeyEventArgs e = new KeyEventArgs(keyData);
                            KeyUp(this, e);
                            bHandled = bHandled | e.Handled;
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                // Exceptions cannot be thrown across the event boundary
                ThrowException(ex);
            }
            //Forward to other handlers only if the event was not handled mouse or keyboard events 
            if (bHandled == true)
            {
                // A nonzero return stops the key from reaching later hooks and the target window.
                return 1;
            }
            else
            {
                // Unhandled keys, and keys whose handler threw before marking them handled,
                // continue down the hook chain.
                return CallNextHookEx(hKeyboardHook, nCode, wParam, lParam);
            }

        }

        /// <summary>
        /// Exceptions cannot be thrown across the event boundary, pass them to their subscribers to re-throw across the right boundary, 
        /// otherwise this gets caught in the nearest try/catch, which is in the framework!
        /// </summary>
        private void ThrowException(Exception ex)
        {
            // With no subscriber the exception is discarded.
            if (Exception != null)
            {
                Exception(this, ex);
            }
        }
    }

}
