/*
 * Gives WPF windows access to the native ShowWindow call and provides a WPF-key version of the
 * scanner key filter. Unminimize and Focus look up the window's handle through its HwndSource and
 * pass a show command to ShowWindow. The window must already have a presentation source; otherwise
 * the lookup yields null and reading Handle throws. FilterKeys accepts letters, digits, Enter,
 * F11, F12 and left Alt, as the Windows Forms filter does, but it also accepts numpad digits
 * directly and does not accept F1.
 */
using System;

using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

namespace BarcodeScannerWPF
{
    public static class Win32
    {
        [DllImport("user32.dll")]
        private static extern bool ShowWindow(
            IntPtr hWnd,
            ShowWindowCommands nCmdShow);

        public static void Unminimize(Window window)
        {
            IntPtr hwnd = (PresentationSource.FromVisual(window) as HwndSource).Handle;
            ShowWindow(hwnd, ShowWindowCommands.Restore);
        }

        public static void Focus(Window window)
        {
            IntPtr hwnd = (PresentationSource.FromVisual(window) as HwndSource).Handle;
            ShowWindow(hwnd, ShowWindowCommands.Focus);
        }

        /// <summary>
        /// Each value is passed unchanged as ShowWindow's nCmdShow argument.
        /// </summary>
        private enum ShowWindowCommands
        {
            Restore = 9,
            Focus = 5
        }

        public static bool FilterKeys(Key key)
        {
            switch (key)
            {
                case Key.A:
                case Key.B:
                case Key.C:
                case Key.D:
                case Key.E:
                case Key.F:
                case Key.G:
                case Key.H:
                case Key.I:
                case Key.J:
                case Key.K:
                case Key.L:
                case Key.M:
                case Key.N:
                case Key.O:
                case Key.P:
                case Key.Q:
                case Key.R:
                case Key.S:
                case Key.T:
                case Key.U:
                case Key.V:
                case Key.W:
                case Key.X:
                case Key.Y:
                case Key.Z:
                    {
                        return true;
                    }

                case Key.D0:
                case Key.D1:
                case Key.D2:
                case Key.D3:
                case Key.D4:
                case Key.D5:
                case Key.D6:
                case Key.D7:
                case Key.D8:
                case Key.D9:
                    {
                        return true;
                    }

                // Numpad digits are accepted directly here, because this class maps no keys to
                // top-row digits.
                case Key.NumPad0:
                case Key.NumPad1:
                case Key.NumPad2:
                case Key.NumPad3:
                case Key.NumPad4:
                case Key.NumPad5:
                case Key.NumPad6:
                case Key.NumPad7:
                case Key.NumPad8:
                case Key.NumPad9:
                    {
                        return true;
                    }

                case Key.Return:
                case Key.F11:
                case Key.F12:
                case Key.LeftAlt:
                    {
                        return true;
                    }

                default:
                    {
                        return false;
                    }
            }

        }
    }
}
