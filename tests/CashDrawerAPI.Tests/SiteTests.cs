/*
 * Runs end-to-end tests against the cash drawer web site and the receipt parser. The Site fixture
 * writes a one-employee permission file, launches the site under mono's xsp server on port 18080
 * and polls Connect until it answers. xUnit shares one Site across SiteTests and kills the server
 * when it disposes the fixture. Each test sets registry values through Registry.Set, posts JSON to
 * an api/CashDrawer action and checks the JSON reply. The printing tests count completed jobs on
 * the Receipt print queue with lpstat before and after they act. Parallelization is disabled for
 * the assembly because the tests share the registry, the print queue and the server port.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using CashDrawerAPI.Common.ReceiptPrinter;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SharedLibrary;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>The CashDrawer site from the installed layout, served on 127.0.0.1:18080.</summary>
    public class Site : IDisposable
    {
        /// <summary>
        /// Encrypted employee number sent as the e field of every authorised request. It is static
        /// so tests can use it without the fixture instance, and the constructor writes it into the
        /// permission file.
        /// </summary>
        public static readonly string Employee = CommonFunctions.EncryptQueryString("501");
        public readonly string Root;
        readonly Process server;

        public Site()
        {
            Root = HostName.Root();
            // Each line holds comma-separated fields: the encrypted employee, an encrypted "1" and
            // two plain fields. The file is overwritten, so 501 is the only listed employee, and
            // UnknownEmployeeIsRefusedAndNothingIsDone relies on any other number being refused.
            File.WriteAllText(Path.Combine(Root, "install", "UserPermissionFile.igo"), Employee + "," + CommonFunctions.EncryptQueryString("1") + ",x,y\n");
            // UseShellExecute false makes the server a direct child Process, which Dispose can
            // later kill.
            server = Process.Start(new ProcessStartInfo("mono", Path.Combine(Root, "stubs/xsp/bin/Debug/xsp.exe") + " --root " + Path.Combine(Root, "install", "CashDrawer") + " --address 127.0.0.1 --port 18080") { UseShellExecute = false });
            // Waits up to 100 tries, 200 ms apart (about 20 seconds), for the server. Only
            // WebException is caught, so a reply that is not JSON ends the constructor with an
            // exception. If the server never answers, the constructor still returns and the first
            // test fails instead.
            for (int i = 0; i < 100; i++)
            {
                try { Post("Connect", new { e = "" }); break; }
                catch (WebException) { Thread.Sleep(200); }
            }
        }

        /// <summary>
        /// Serialises the request object as the JSON body and parses the reply body as a JObject.
        /// An HTTP error status throws WebException rather than returning the error body.
        /// </summary>
        public static JObject Post(string action, object request)
        {
            using (var client = new WebClient())
            {
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                return JObject.Parse(client.UploadString("http://127.0.0.1:18080/api/CashDrawer/" + action, JsonConvert.SerializeObject(request)));
            }
        }

        /// <summary>
        /// Counts completed jobs of the Receipt queue as the non-empty lines lpstat prints, one per
        /// job. The count only grows, so tests compare it with a value taken before they act.
        /// </summary>
        public static int PrintedJobs()
        {
            var lpstat = Process.Start(new ProcessStartInfo("lpstat", "-W completed -o Receipt") { UseShellExecute = false, RedirectStandardOutput = true });
            string output = lpstat.StandardOutput.ReadToEnd();
            lpstat.WaitForExit();
            return output.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Length;
        }

        /// <summary>
        /// Polls every 200 ms, up to 100 times, until at least count jobs have completed. On
        /// timeout it returns silently and leaves the following assertion to report the shortfall.
        /// </summary>
        public static void WaitForJobs(int count)
        {
            for (int i = 0; i < 100 && PrintedJobs() < count; i++) Thread.Sleep(200);
        }

        public void Dispose() { server.Kill(); }
    }

    public class SiteTests : IClassFixture<Site>
    {
        /// <summary>
        /// A minimal valid receipt written as single-quoted JSON, which Receipt accepts. Tests
        /// alter it, for example by renaming Total, to provoke errors.
        /// </summary>
        const string Sale = "{'ReceiptNumber':'77','Date':'1/2/2026','Time':'9:00 AM','Total':'$5.00','SaleItemList':[['1','Towel','$5.00']],'PaymentItemList':[['CASH','$5.00']]}";

        public SiteTests(Site site)
        {
            // Runs before every test, since xUnit constructs the class per test. It restores the
            // printer name that ReceiptErrorsAndAMissingPrinterAreAnswered blanks.
            Registry.Set("ReceiptPrinter", "Receipt");
        }

        [Fact]
        public void PrintTestPrintsOnTheReceiptQueue()
        {
            int before = Site.PrintedJobs();
            var response = Site.Post("PrintTest", new { e = Site.Employee });
            // auth tells whether the employee was found. The error text is passed as the failure
            // message in case success is false.
            Assert.True((bool)response["auth"]);
            Assert.True((bool)response["success"], (string)response["error"]);
            Site.WaitForJobs(before + 1);
            Assert.Equal(before + 1, Site.PrintedJobs());
            // Rendered at the report's 3in by 11in page (points), beside the site's shadow-copied SharedLibrary.dll.
            string rendered = Directory.GetDirectories(Path.GetTempPath(), "*-temp-aspnet-*")
                .SelectMany(dir => Directory.GetFiles(dir, "image.pdf", SearchOption.AllDirectories)).OrderBy(File.GetLastWriteTimeUtc).Last();
            // 3 in × 72 = 216 points and 11 in × 72 = 792 points. Ordering by last write time
            // picks this call's PDF when several temp-aspnet folders exist.
            Assert.Contains("/MediaBox [0 0 216 792]", File.ReadAllText(rendered));
        }

        /// <summary>
        /// The copies setting is clamped: 5 prints 2 jobs and 0 prints 1, so every receipt prints
        /// once or twice.
        /// </summary>
        [Theory]
        [InlineData("5", 2)]
        [InlineData("0", 1)]
        public void PrintReceiptPrintsItsCopiesBoundedToOneOrTwo(string copies, int printed)
        {
            Registry.Set("ReceiptCopies", copies);
            int before = Site.PrintedJobs();
            var response = Site.Post("PrintReceipt", new { e = Site.Employee, json = Sale });
            Assert.True((bool)response["success"], (string)response["error"]);
            Site.WaitForJobs(before + printed);
            // The extra half second lets any surplus job complete, so printing too many copies is
            // caught as well as too few.
            Thread.Sleep(500);
            Assert.Equal(before + printed, Site.PrintedJobs());
        }

        [Fact]
        public void ReceiptErrorsAndAMissingPrinterAreAnswered()
        {
            // The reply's error is a fixed prefix followed by the parser's message, here for a
            // receipt whose Total key was renamed to Sum.
            Assert.Equal("Receipt Data is Invalid with exception: Required parameters missing: Total",
                (string)Site.Post("PrintReceipt", new { e = Site.Employee, json = Sale.Replace("'Total'", "'Sum'") })["error"]);
            // A blank printer name makes PrintTest fail before printing; the constructor restores
            // the name for the next test.
            Registry.Set("ReceiptPrinter", "");
            var response = Site.Post("PrintTest", new { e = Site.Employee });
            Assert.False((bool)response["success"]);
            Assert.Equal("Error: No printer set.", (string)response["error"]);
        }

        [Fact]
        public void ConnectTellsTheEnabledDevicesAndTheDrawer()
        {
            // Device flags are stored as the strings 1 or 0 and the drawer ID is stored encrypted.
            // Connect answers booleans and the decrypted ID 7, and isReceiptPrinter follows from
            // the printer name set in the constructor.
            Registry.Set("CashDrawer", "1");
            Registry.Set("FingerPrint", "0");
            Registry.Set("SignaturePad", "1");
            Registry.Set("ClubCashDrawerID", CommonFunctions.EncryptQueryString("7"));
            var response = Site.Post("Connect", new { e = Site.Employee });
            Assert.True((bool)response["success"]);
            Assert.True((bool)response["isReceiptPrinter"]);
            Assert.True((bool)response["isCashDrawer"]);
            Assert.False((bool)response["isFingerPrint"]);
            Assert.True((bool)response["isSignaturePad"]);
            Assert.Equal("7", (string)response["clubCashDrawerID"]);
        }

        [Fact]
        public void OpenCashDrawerWithoutDeviceFails()
        {
            // When no drawer device is found, the action reports failure in the JSON reply instead
            // of raising an HTTP error.
            var response = Site.Post("OpenCashDrawer", new { e = Site.Employee });
            Assert.False((bool)response["success"]);
            Assert.Equal("Cash drawer not found.", (string)response["error"]);
        }

        [Fact]
        public void FingerPrintEnrollmentTellsTheScannerAndCaptures()
        {
            // isEnrolled stores update in FingerPrintEnrollingDT. isEnrolling instead stores a
            // parseable timestamp and then, with no reader found, answers failure.
            Assert.True((bool)Site.Post("FingerPrint", new { e = Site.Employee, isEnrolled = true })["success"]);
            Assert.Equal("update", RegistryHelper.ReadRegKey(RegistryHelper.RegKey.FingerPrintEnrollingDT));

            var response = Site.Post("FingerPrint", new { e = Site.Employee, isEnrolling = true });
            Assert.True(DateTime.TryParse(RegistryHelper.ReadRegKey(RegistryHelper.RegKey.FingerPrintEnrollingDT), out DateTime _));
            Assert.False((bool)response["success"]);
            Assert.Equal("Fingerprint reader not found.", (string)response["error"]);
        }

        [Fact]
        public void SignaturePadActionIsHandedOnAndTheSignatureAnswered()
        {
            // The signature is read back from this setting and the requested action is stored in
            // SignaturePadControl. No e field is sent, yet the call succeeds.
            Registry.Set("SignaturePadSigningData", "aGVsbG8=");
            var response = Site.Post("SignaturePad", new { action = "signing" });
            Assert.True((bool)response["success"]);
            Assert.Equal("aGVsbG8=", (string)response["signature"]);
            Assert.Equal("signing", RegistryHelper.ReadRegKey(RegistryHelper.RegKey.SignaturePadControl));
        }

        [Fact]
        public void UnknownEmployeeIsRefusedAndNothingIsDone()
        {
            // Seeds a marker so the test can show that the refused call wrote nothing to
            // FingerPrintEnrollingDT.
            Registry.Set("FingerPrintEnrollingDT", "before");
            var response = Site.Post("FingerPrint", new { e = CommonFunctions.EncryptQueryString("999"), isEnrolled = true });
            Assert.False((bool)response["auth"]);
            Assert.False((bool)response["success"]);
            Assert.Equal("before", RegistryHelper.ReadRegKey(RegistryHelper.RegKey.FingerPrintEnrollingDT));
        }
    }

    /// <summary>
    /// Parses receipt JSON directly, with no site or printer involved.
    /// </summary>
    public class ReceiptTests
    {
        [Fact]
        public void TestReceiptInSingleQuotesIsReadAndValid()
        {
            // Sale items are arrays. With three entries the third is Price; with four the third is
            // Cost and the fourth is Price, as the second item shows.
            var receipt = new Receipt("{'ClubName':'BusinessName','ReceiptNumber':'12345','Date':'1/1/2000','Time':'12:00 AM','Total':'$0.00','SaleItemList':[['1','test item','$0.00'],['2','bar','$1.00','$2.00']],'PaymentItemList':[['VISA 1234', '$0.00']]}");
            Assert.True(receipt.IsValid, receipt.Error);
            Assert.Equal("BusinessName", receipt.ClubName);
            Assert.Equal("test item", receipt.SaleItemList[0].Name);
            Assert.Equal("$0.00", receipt.SaleItemList[0].Price);
            Assert.Equal("$1.00", receipt.SaleItemList[1].Cost);
            Assert.Equal("$2.00", receipt.SaleItemList[1].Price);
            Assert.Equal("VISA 1234", receipt.PaymentItemList[0].Name);
        }

        /// <summary>
        /// Each case drops one required part, and Date and Time accept any text. Unparseable input
        /// gets a fixed prefix followed by the parser's own message, hence StartsWith.
        /// </summary>
        [Theory]
        [InlineData("{'ReceiptNumber':'1','Date':'d','Time':'t','SaleItemList':[['1','a','$1']],'PaymentItemList':[['CASH','$1']]}", "Required parameters missing: Total")]
        [InlineData("{'ReceiptNumber':'1','Date':'d','Time':'t','Total':'$1','PaymentItemList':[['CASH','$1']]}", "Missing or invalid Sale Item List.")]
        [InlineData("{'ReceiptNumber':'1','Date':'d','Time':'t','Total':'$1','SaleItemList':[['1','a','$1']]}", "Missing or invalid Payment List.")]
        [InlineData("not json", "Invalid receipt data: ")]
        public void InvalidReceiptSaysWhy(string json, string error)
        {
            var receipt = new Receipt(json);
            Assert.False(receipt.IsValid);
            Assert.StartsWith(error, receipt.Error);
        }
    }
}
