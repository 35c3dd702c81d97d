/*
 * Defines the process exit codes: success, general failure, and two specific failure causes.
 */
using SharedLibrary;
using System.Windows.Controls;
using System.Windows;

namespace BarcodeScannerWPF
{
    public enum ApplicationExitCode
    {
        Success = 0,
        Failure = 1,
        CantWriteToApplicationLog = 2,
        CantPersistApplicationState = 3
    }
}
