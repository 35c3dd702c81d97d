/*
 * A command that toggles the application's main window between minimised and normal each time it
 * runs; it can always run.
 */
using System;
using System.Windows.Input;

namespace BarcodeScannerWPF
{
    class StatusTrayDoubleClickCommand : ICommand
    {
        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged;
        
        private void FireCanExecuteChanged()
        {
            //Notify WPF that Command state has changed.
            CanExecuteChanged?.Invoke(this, null);
        }

        public void Execute(object parameter)
        {
            // Normal and Maximized both minimise, while a minimised window is always restored to
            // Normal, never to a previous maximised state.
            if (System.Windows.Application.Current.MainWindow.WindowState != System.Windows.WindowState.Minimized)
            {
                System.Windows.Application.Current.MainWindow.WindowState = System.Windows.WindowState.Minimized;
            }
            else
            {
                System.Windows.Application.Current.MainWindow.WindowState = System.Windows.WindowState.Normal;
            }
        }
    }
}
