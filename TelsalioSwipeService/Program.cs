/*
 * Starts the card reader service in one of two ways. With a debugger attached, it builds a
 * Service, starts its connection loop directly and blocks forever. Otherwise it hands the Service
 * to the Windows service control manager, which calls OnStart.
 */
using System.Diagnostics;
using System.ServiceProcess;
using System.Threading;

namespace syvaria.Tokenizer.TelsalioSwipeService
{
    /// <summary>
    /// Main class.
    /// </summary> 
    static class Program
    {
        public static readonly string EventLogName = "Belnovex Telsalio Card Swipe";
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            if (Debugger.IsAttached)
            {
                using (var svc = new Service())
                {
                    svc.StartCCSwipe();
                    Thread.Sleep(Timeout.Infinite);
                }
            }
            else
            {
                ServiceBase.Run(new ServiceBase[] { new Service() });
            }
        }
    }
}
