using System.Windows;

namespace elbeVio
{
    public partial class App : Application
    {
    }
}
