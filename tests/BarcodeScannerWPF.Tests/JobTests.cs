using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using BarcodeScannerWPF;
using SharedLibrary;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>Signed in to club 1001 at the back-end stand-in, reached as the scanner reaches it.</summary>
    public class SignedInScanner : IDisposable
    {
        public readonly string Received = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        readonly ServiceHost backEnd;

        public SignedInScanner()
        {
            Registry.SignIn("1001", "riverside-secret", "http://127.0.0.1:18733/Utility/scanner.svc");
            Registry.Set("InstanceName", "riverside");
            Registry.Set("CashDrawerName", "Front desk");
            Registry.Set("Debug", "0");
            HostName.Serve("riverside.syvaria.com", "127.0.0.2", 18733);
            backEnd = BackEnd.Program.Start(18733, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "backend-data.json"), Received);
            Directory.CreateDirectory(Path.GetDirectoryName(MemberFile));
            File.Delete(MemberFile);
        }

        public static string MemberFile => Job.PathToDataFiles() + ConfigurationManager.AppSettings["ImportFile_Directory"] + ConfigurationManager.AppSettings["FileName"];
        public static string AttendanceFile => Job.PathToDataFiles() + ConfigurationManager.AppSettings["Attendance_Directory"] + ConfigurationManager.AppSettings["Attendance_FileName"];

        public void Dispose() { backEnd.Close(); }
    }

    public class JobTests : IClassFixture<SignedInScanner>
    {
        readonly SignedInScanner scanner;

        public JobTests(SignedInScanner scanner)
        {
            this.scanner = scanner;
            Registry.SignIn("1001", "riverside-secret", "http://127.0.0.1:18733/Utility/scanner.svc");
            if (!File.Exists(SignedInScanner.MemberFile))
                Job.EveryOneHoursJob(null);
        }

        [Fact]
        public void HourlyJobWritesTheMemberFileFromTheBackEnd()
        {
            File.Delete(SignedInScanner.MemberFile);
            Registry.Set("LastOfflineSync", "");

            var response = Job.EveryOneHoursJob(null);

            Assert.Equal(7, response.Customers.Length);
            string members = File.ReadAllText(SignedInScanner.MemberFile);
            Assert.Contains("100100", members);
            Assert.Contains("200200", members);
            Assert.False(string.IsNullOrEmpty(RegistryHelper.ReadRegKey(RegistryHelper.RegKey.LastOfflineSync)));
        }

        [Theory]
        [InlineData("100100", "Access Granted", "N/A")]
        [InlineData("200100", "Access Granted", "N/A")]
        [InlineData("100300", "Access Denied", "Membership Expired.")]
        [InlineData("100200", "Access Denied", "Terminated Member.")]
        [InlineData("200200", "Access Denied", "Member's current membership does not allow reciprocity.")]
        [InlineData("100400", "Access Denied", "Member's current status does not allow door access.")]
        [InlineData("100500", "Access Denied", "Member has been assigned an attribute named 'Prevent Door Access'.")]
        [InlineData("999999", "Access Denied", "No record found.")]
        public void HandScanIsCheckedAgainstTheMemberFileAndRecorded(string barcode, string result, string reason)
        {
            var customer = Job.ValidateMemberLocal(barcode);

            Assert.Equal(result, customer.Result);
            Assert.Equal(reason, customer.Reason);
            var row = CustomerBarcodeCache.ScanDataTable.Rows.Cast<System.Data.DataRow>().Last();
            Assert.Equal(barcode, row["Barcode"]);
            Assert.Equal(result, row["Result"]);
            Assert.Equal("Front desk", row["Location"]);
        }

        [Fact]
        public void WithoutTheMemberFileAScanIsDenied()
        {
            File.Move(SignedInScanner.MemberFile, SignedInScanner.MemberFile + ".away");
            try
            {
                var customer = Job.ValidateMemberLocal("100100");
                Assert.Equal("Access Denied", customer.Result);
                Assert.StartsWith("Network problem and local database not synced", customer.Reason);
            }
            finally
            {
                File.Move(SignedInScanner.MemberFile + ".away", SignedInScanner.MemberFile);
            }
        }

        [Fact]
        public void AttendanceIsUploadedAndArchivedAndAFailedUploadIsCounted()
        {
            Job.ValidateMemberLocal("100100");
            Registry.Set("FailedSyncCount", "3");
            Job.SendFileToByte(null);

            Assert.False(File.Exists(SignedInScanner.AttendanceFile));
            string uploaded = Directory.GetFiles(Path.Combine(scanner.Received, "attendance", "1001")).Last();
            Assert.Contains("\"100100\",\"Access Granted\"", File.ReadAllText(uploaded));
            Assert.Equal("0", RegistryHelper.ReadRegKey(RegistryHelper.RegKey.FailedSyncCount));

            Job.ValidateMemberLocal("100100");
            Registry.SignIn("1001", "wrong-secret", "http://127.0.0.1:18733/Utility/scanner.svc");
            Job.SendFileToByte(null);
            Assert.True(File.Exists(SignedInScanner.AttendanceFile));
            Assert.Equal("1", RegistryHelper.ReadRegKey(RegistryHelper.RegKey.FailedSyncCount));
        }

        [Fact]
        public void DoorOpensThenClosesOnTheSerialPort()
        {
            string port = Path.Combine(Path.GetTempPath(), "door-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            var pair = Process.Start(new ProcessStartInfo("socat", "pty,raw,echo=0,link=" + port + "A pty,raw,echo=0,link=" + port + "B") { UseShellExecute = false });
            try
            {
                for (int i = 0; i < 50 && !File.Exists(port + "B"); i++) Thread.Sleep(100);
                using (var controller = new StreamReader(new FileStream(port + "B", FileMode.Open, FileAccess.Read)))
                {
                    Registry.Set("DoorAccessComPort", port + "A");
                    Registry.Set("DoorAccessOpenSeconds", "1");

                    // Job runs in a child whose serial port may open the pty (pty-modem-lines.c).
                    string here = AppDomain.CurrentDomain.BaseDirectory, shim = port + ".so";
                    Process.Start("gcc", "-shared -fPIC -o " + shim + " " + Path.Combine(here, "pty-modem-lines.c") + " -ldl").WaitForExit();
                    var run = new ProcessStartInfo("csharp", "-r:" + Path.Combine(here, "BarcodeScannerWPF.exe") + " -e BarcodeScannerWPF.Job.OpenAndCloseDoor();") { UseShellExecute = false, WorkingDirectory = here };
                    run.EnvironmentVariables["LD_PRELOAD"] = shim;
                    Process.Start(run).WaitForExit();

                    var lines = System.Threading.Tasks.Task.Run(() => controller.ReadLine() + controller.ReadLine());
                    Assert.True(lines.Wait(5000));
                    Assert.Equal("n1f1", lines.Result);
                }
            }
            finally
            {
                pair.Kill();
            }
        }
    }
}
