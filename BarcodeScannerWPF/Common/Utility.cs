/*
 * Declares an empty Utility class with only a public parameterless constructor.
 */
using System.Windows;
using System.Windows.Interop;

namespace BarcodeScannerWPF.Common
{
    public class Utility
    {
        public Utility()
        {
        }
    }
}
