/*
 * Tests the CashDrawer service in console mode against a local back end started on port 18733 from
 * backend-data.json. Each test signs in through registry settings and runs RunAsConsole. It then
 * checks the MultipleCreditCardReader value the service stored and the permission file its timer
 * writes. xUnit creates a new instance per test, so each test gets its own back end and service.
 * Dispose stops the service's timer and closes the host so the port is free again. Reflection
 * reaches the non-public timer field and the CallUserPermissionAccess method.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using CashDrawerService;
using SharedLibrary;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class CashDrawerTests : IDisposable
    {
        const string Url = "http://127.0.0.1:18733/Utility/scanner.svc";
        /// <summary>
        /// GetTempFileName creates a new file on each call, so every test instance gets its own
        /// .received path.
        /// </summary>
        readonly ServiceHost backEnd = BackEnd.Program.Start(18733, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "backend-data.json"), Path.GetTempFileName() + ".received");
        readonly CashDrawer service = new CashDrawer();

        public CashDrawerTests()
        {
            // RunAsConsole waits for a line before it stops.
            Console.SetIn(TextReader.Null);
        }

        /// <summary>
        /// The null-conditional skips disposal when RunAsConsole never created the timer.
        /// </summary>
        public void Dispose()
        {
            // The service's minute timer would go on running into the next test.
            ((Timer)typeof(CashDrawer).GetField("ServiceTimerCallUserPermissionAccess", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(service))?.Dispose();
            backEnd.Close();
        }

        void WritePermissionFile()
        {
            // Runs one timer tick synchronously with a null state, so the test can check the file
            // at once instead of waiting a minute.
            typeof(CashDrawer).GetMethod("CallUserPermissionAccess", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(service, new object[] { null });
        }

        static string MultipleReaders()
        {
            return RegistryHelper.ReadRegKey(RegistryHelper.RegKey.MultipleCreditCardReader);
        }

        [Fact]
        public void StartStoresReaderSettingAndTimerWritesEmployeesOfTheClub()
        {
            // Club 1001 with its matching key receives its two employees. The back end's answer
            // also makes the service store True for multiple readers.
            Registry.SignIn("1001", "riverside-secret", Url);
            // Null deletes the value, so the later assertion proves that RunAsConsole wrote it.
            Registry.Set("MultipleCreditCardReader", null);
            File.Delete(Setting.CashDrawerPermissionFilePath);

            service.RunAsConsole(new string[0]);
            Assert.Equal("True", MultipleReaders());

            // Waits up to 30 seconds for the timer's first write, then half a second more so the
            // file is complete before it is read.
            for (int i = 0; i < 300 && !File.Exists(Setting.CashDrawerPermissionFilePath); i++) Thread.Sleep(100);
            Thread.Sleep(500);
            // Every field of every line is encrypted separately, so each field is decrypted and
            // the fields are rejoined with commas.
            var employees = File.ReadAllLines(Setting.CashDrawerPermissionFilePath)
                .Select(line => string.Join(",", line.Split(',').Select(field => CommonFunctions.DecryptQueryString(field)))).ToArray();
            Assert.Equal(new[] { "501,1,Dana,Frost", "502,3,Omar,Reyes" }, employees);
        }

        [Fact]
        public void UnreachableBackEndStoresFalseAndKeepsThePermissionFile()
        {
            // Nothing listens on port 1, so the reader setting falls back to False and a timer
            // tick leaves the existing file untouched.
            Registry.SignIn("1001", "riverside-secret", "http://127.0.0.1:1/Utility/scanner.svc");
            Registry.Set("MultipleCreditCardReader", null);
            File.WriteAllText(Setting.CashDrawerPermissionFilePath, "kept");

            service.RunAsConsole(new string[0]);
            Assert.Equal("False", MultipleReaders());
            WritePermissionFile();
            Assert.Equal("kept", File.ReadAllText(Setting.CashDrawerPermissionFilePath));
        }

        [Fact]
        public void WrongSecretKeyGetsNoEmployeesAndKeepsThePermissionFile()
        {
            // The back end refuses club 2002 with this key: the earlier True becomes False and the
            // file is kept.
            Registry.SignIn("2002", "riverside-secret", Url);
            Registry.Set("MultipleCreditCardReader", "True");
            File.WriteAllText(Setting.CashDrawerPermissionFilePath, "old");

            service.RunAsConsole(new string[0]);
            Assert.Equal("False", MultipleReaders());
            WritePermissionFile();
            Assert.Equal("old", File.ReadAllText(Setting.CashDrawerPermissionFilePath));
        }
    }
}
