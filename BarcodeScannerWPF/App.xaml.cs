using System.Windows;

namespace BarcodeScannerWPF
{
    public partial class App : Application
    {
    }
}
