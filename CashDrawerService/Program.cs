/*
 * Entry point that runs CashDrawer under the service control manager, or, when started
 * interactively, in console mode until a line is entered.
 */
using CashDrawerService;
using System;
using System.ServiceProcess;

namespace CashDrawerService
{
    static class Program
    {
        public static readonly string EventLogName = "IGO360 Cash Drawer Service";
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            if (!Environment.UserInteractive)
            {
                ServiceBase.Run(new CashDrawer());
            }
            else
            {
                CashDrawer service = new CashDrawer();
                service.RunAsConsole(args);
            }
        }
    }
}
