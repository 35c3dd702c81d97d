/*
 * Installer found by installation tools through RunInstaller(true); construction only creates an
 * empty component container.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace CashDrawerService
{
    [RunInstaller(true)]
    public partial class ProjectInstaller : System.Configuration.Install.Installer
    {
        public ProjectInstaller()
        {
            InitializeComponent();
        }
    }
}
