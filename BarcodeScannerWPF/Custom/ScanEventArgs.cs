/*
 * Carries one completed read to OnScan handlers: the extracted code and the name of the scanner
 * that produced it. Both values are set once in the constructor and are read-only; the
 * one-argument constructor leaves the scanner name empty.
 */
namespace BarcodeScannerWPF.Custom
{
    /// <summary>
    /// Used to return scanned digits in event handler
    /// </summary>
    public class ScanEventArgs
    {

        private string m_strScannedDigits = string.Empty;
        private string m_strScannerUsed = string.Empty;

        // Constructor
        public ScanEventArgs(string strScannedDigits)
            : this(string.Empty, strScannedDigits)
        {
        }

        /// <summary>
        /// KeyboardWedgeScanner passes HandScanner or DoorScanner here together with the trimmed
        /// code.
        /// </summary>
        public ScanEventArgs(string strScanner, string strScannedDigits)
        {
            m_strScannerUsed = strScanner;
            m_strScannedDigits = strScannedDigits;
        }

        public string ScannedDigits
        {
            get
            {
                return m_strScannedDigits;
            }
        }

        /// <summary>
        /// returns the identity of the scanner that was used to scan the digits
        /// </summary>
        public string ScannerUsed
        {
            get
            {
                return m_strScannerUsed;
            }
        }
    }

}
