/*
 * Logging over log4net. Each FileLogService logs under its type's name; unless the program's
 * configuration sets log4net up, every program appends to Logs/<program>.log beside its
 * executable.
 */
using System;
using System.IO;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;

namespace SharedLibrary.Log4Net
{
    public interface ILogService
    {
        void Info(string message);
        void Warn(string message);
        void Error(string message);
    }

    public class FileLogService : ILogService
    {
        /// <summary>
        /// Static, so services built at the same moment on several threads can't both find the
        /// repository unconfigured and add two appenders, which would write every line twice.
        /// </summary>
        private static readonly object configureLock = new object();
        private readonly ILog log;

        public FileLogService(Type type)
        {
            lock (configureLock)
            {
                // Configured is already true when the program's configuration has set log4net up;
                // its appenders are then kept and none is added.
                if (!LogManager.GetRepository(type.Assembly).Configured)
                {
                    // For example, elbeVio.exe run from C:\App writes C:\App\Logs\elbeVio.log.
                    // MinimalLock holds the file only while writing, so several processes can
                    // append to it.
                    var appender = new FileAppender
                    {
                        File = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs", AppDomain.CurrentDomain.FriendlyName.Replace(".exe", string.Empty) + ".log"),
                        AppendToFile = true,
                        LockingModel = new FileAppender.MinimalLock(),
                        Layout = new PatternLayout("%date [%thread] %-5level %logger - %message%newline")
                    };
                    // Must come after the properties are set; until it runs, the appender has not
                    // opened its file.
                    appender.ActivateOptions();
                    BasicConfigurator.Configure(LogManager.GetRepository(type.Assembly), appender);
                }
            }
            log = LogManager.GetLogger(type);
        }

        public void Info(string message) { log.Info(message); }

        public void Warn(string message) { log.Warn(message); }

        public void Error(string message) { log.Error(message); }
    }
}
