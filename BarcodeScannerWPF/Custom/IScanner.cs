/*
 * Declares the scan callback signature and the start/stop contract shared by scanners. A
 * ScannerEventHandler receives the scanner as sender and a ScanEventArgs carrying the code and the
 * scanner name. Start begins watching for reads and Stop ends it; subscribe to OnScan before Start
 * so that no read is raised without a listener.
 */
using System;

namespace BarcodeScannerWPF.Custom
{
    public delegate void ScannerEventHandler(Object Sender, ScanEventArgs ScannerEventArgs);

    /// <summary>
    /// All scanners implement this interface
    /// Main scan events can subscribe to the OnScan event.
    /// Exceptions can be listened to by processes by subscribing to the Exception event.
    /// Exceptions are handled by the scanner and it continues to run after raising an exception
    /// </summary>
    public interface IScanner
    {
        /// <summary>
        /// Registers the Scanners with the main window using the ScannerControl object.
        /// Subscribe to this event for receiving Scans
        /// </summary>
        event ScannerEventHandler OnScan;

        /// <summary>
        /// Call to start the scanner
        /// </summary>
        void Start();

        /// <summary>
        /// Call to stop the scanner
        /// </summary>
        void Stop();
    }

}
