/*
 * The member list read from the local member file (BarcodeDataTable) and the scans waiting to be
 * sent and written to the attendance file (ScanDataTable), kept for the whole process.
 */
using System.Data;

namespace BarcodeScannerWPF
{
    public static class CustomerBarcodeCache
    {
        public static DataTable BarcodeDataTable { get; set; }
        public static DataTable ScanDataTable { get; set; }
    }
}
