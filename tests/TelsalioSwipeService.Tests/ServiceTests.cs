using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using SharedLibrary;
using syvaria.Tokenizer.TelsalioSwipeService;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>The service started as its host starts it, the tokenizer stand-in behind its TLS front.</summary>
    public class RunningService : IDisposable
    {
        /// <summary>
        /// Written as the FacilityKey setting. FacilityID and FacilityCode below come from
        /// BackEnd.Program.ForFacility, and the tokenizer is expected to receive them as F-1001 and
        /// AUTH-1001.
        /// </summary>
        public const string FacilityKey = "q83vEjRWeJASNFZ4kBI0VniQEjRWeJAS";
        public readonly string Received = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        /// <summary>
        /// The service's log: a Logs folder beside the test binaries, with the app domain's name
        /// minus .exe.
        /// </summary>
        public readonly string Log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs", AppDomain.CurrentDomain.FriendlyName.Replace(".exe", string.Empty) + ".log");
        readonly ServiceHost tokenizer;
        public readonly Service Service;

        public RunningService()
        {
            // Set up before the service starts, so its first request can reach the tokenizer
            // through the TLS front.
            HostName.Serve("tokenizer-staging.paygateway.example", "127.0.0.1", 18744);
            tokenizer = Tokenizer.Program.Start(18744, Received);

            // Reads arrive as files in this folder. It lies under the GUID-named Received path, so
            // each fixture gets its own folder.
            MTSCRANET.MTSCRA.DropFolder = Path.Combine(Received, "reader");
            Registry.Set("Mode", "Local");
            Registry.Set("CCType", "");
            Registry.Set("FacilityKey", FacilityKey);
            Registry.Set("FacilityID", BackEnd.Program.ForFacility("F-1001"));
            Registry.Set("FacilityCode", BackEnd.Program.ForFacility("AUTH-1001"));
            Registry.Set("MultipleCreditCardReader", "False");
            Registry.Set("ClubCashDrawerID", CommonFunctions.EncryptQueryString("7"));
            Registry.Set("User", CommonFunctions.EncryptQueryString("desk@riverside.example"));
            // The settings are written first so the service finds them when card reading starts.
            Service = new Service();
            Service.StartCCSwipe();
        }

        public JObject[] Swipes()
        {
            string file = Path.Combine(Received, "swipes.log");
            // One JSON object per line. Before the first request the file does not exist and the
            // count is zero.
            return File.Exists(file) ? File.ReadAllLines(file).Select(JObject.Parse).ToArray() : new JObject[0];
        }

        /// <summary>Drops a card read at the reader and waits until the tokenizer has one swipe more.</summary>
        public JObject Drop(string name, string content, bool expectSwipe = true)
        {
            int before = Swipes().Length;
            // Writing under a .tmp name and then renaming makes the read appear in one step, so a
            // half-written file is never seen under its final name.
            File.WriteAllText(Path.Combine(MTSCRANET.MTSCRA.DropFolder, name + ".tmp"), content);
            File.Move(Path.Combine(MTSCRANET.MTSCRA.DropFolder, name + ".tmp"), Path.Combine(MTSCRANET.MTSCRA.DropFolder, name));
            // Polls up to 100 times, 100 ms apart when a swipe is expected and 20 ms when not, so
            // a negative case costs about 2 seconds. Returns the first new request, or null if
            // none arrived.
            for (int i = 0; i < 100 && Swipes().Length == before; i++) Thread.Sleep(expectSwipe ? 100 : 20);
            return Swipes().Skip(before).FirstOrDefault();
        }

        public void Dispose()
        {
            // OnStop is non-public, so reflection runs the service's own stop before the tokenizer
            // host closes.
            typeof(Service).GetMethod("OnStop", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Service, null);
            tokenizer.Close();
        }
    }

    public class ServiceJobTests : IClassFixture<RunningService>
    {
        /// <summary>
        /// Track and KSN values are hex strings on separate lines. Track2 and KSN are expected to
        /// reach the tokenizer unchanged.
        /// </summary>
        const string Swipe = "TRACK1=2542343131313131313131313131313131315E444F452F4A4F484E5E323531323F\nTRACK2=3B343131313131313131313131313131313D323531323F\nKSN=FFFF9876543210E00001\n";
        readonly RunningService run;

        public ServiceJobTests(RunningService run)
        {
            this.run = run;
            // The fixture is shared, so each test first resets the settings other tests change. It
            // then waits up to 10 seconds for the service to create the drop folder.
            Registry.Set("MultipleCreditCardReader", "False");
            Registry.Set("FacilityID", BackEnd.Program.ForFacility("F-1001"));
            for (int i = 0; i < 100 && !Directory.Exists(MTSCRANET.MTSCRA.DropFolder); i++) Thread.Sleep(100);
        }

        /// <summary>
        /// Builds one tag-length-value item: the length is the value's byte count in two hex
        /// digits. For example, a 20-hex-digit value gets 0A.
        /// </summary>
        static string Tlv(string tag, string valueHex)
        {
            return tag + (valueHex.Length / 2).ToString("X2") + valueHex;
        }

        static string ChipRead(string ksn56, string ksn54)
        {
            // Wraps four items in an F9 container and prefixes the whole with its byte length in
            // four hex digits. DFDF59 carries the EMV data the test expects back; DFDF56 and
            // DFDF54 carry the two candidate KSNs.
            string body = Tlv("DFDF25", "4234343137383900") + Tlv("DFDF56", ksn56) + Tlv("DFDF54", ksn54) + Tlv("DFDF59", "9F2608A1B2C3D4E5F607");
            string inner = "F9" + (body.Length / 2).ToString("X2") + body;
            return (inner.Length / 2).ToString("X4") + inner;
        }

        [Fact]
        public void SwipeReachesTokenizerWithDecryptedFacilityAndItsAnswerIsLogged()
        {
            JObject swipe = run.Drop("1.swipe", Swipe);
            Assert.Equal("F-1001", (string)swipe["FacilityID"]);
            Assert.Equal("AUTH-1001", (string)swipe["FacilityAuthCode"]);
            Assert.Equal(CommonFunctions.EncryptQueryString("desk@riverside.example"), (string)swipe["User"]);
            // Without multiple readers the drawer ID is sent empty.
            Assert.Equal("", (string)swipe["CashDrawerID"]);
            Assert.Equal("3B343131313131313131313131313131313D323531323F", (string)swipe["Track2"]);
            Assert.Equal("FFFF9876543210E00001", (string)swipe["KeySerialNumber"]);
            // Gives the service time to log the tokenizer's answer after the request has been
            // seen.
            Thread.Sleep(500);
            Assert.Contains("OnDataReceived - Service Response - Status: Success; Type: Unspecified; Last4: 1111", File.ReadAllText(run.Log));
        }

        [Fact]
        public void SwipeWithoutDataOrWithBlankFacilityIsNotSent()
        {
            // Empty track data is logged as unsuccessful and nothing is sent. After that, a
            // whitespace FacilityID counts as blank and also stops the send.
            Assert.Null(run.Drop("2.swipe", "TRACK1=\n", false));
            Assert.Contains("OnDataReceived - Swipe was unsuccessful", File.ReadAllText(run.Log));

            Registry.Set("FacilityID", " ");
            Assert.Null(run.Drop("3.swipe", Swipe, false));
            Assert.Contains("OnDataReceived - FacilityID or FacilityAuthCode is unreadable or blank", File.ReadAllText(run.Log));
        }

        [Fact]
        public void MultipleReadersSendTheDrawerId()
        {
            Registry.Set("MultipleCreditCardReader", "True");
            // With multiple readers, the decrypted ClubCashDrawerID, 7, is sent.
            Assert.Equal("7", (string)run.Drop("4.swipe", Swipe)["CashDrawerID"]);
        }

        [Fact]
        public void ChipReadStartsOnInitiateCCReadDTAndSendsEmvWithKsnFromDFDF56OrDFDF54()
        {
            // A changed InitiateCCReadDT starts a chip read, and the 1.5 s pause lets the service
            // react before the file arrives. The first read uses the DFDF56 KSN. The second has
            // zeros there and falls back to DFDF54, and its timestamp is a second later so the
            // value certainly changes.
            RegistryHelper.WriteRegKey(RegistryHelper.RegKey.InitiateCCReadDT, DateTime.Now.ToString("o"));
            Thread.Sleep(1500);
            JObject chip = run.Drop("5.arqc", ChipRead("FFFF9876543210E00002", "FFFF0000000000000009"));
            Assert.Equal("9F2608A1B2C3D4E5F607", (string)chip["EMV"]);
            Assert.Equal("FFFF9876543210E00002", (string)chip["KeySerialNumber"]);
            Assert.Equal("F-1001", (string)chip["FacilityID"]);

            RegistryHelper.WriteRegKey(RegistryHelper.RegKey.InitiateCCReadDT, DateTime.Now.AddSeconds(1).ToString("o"));
            Thread.Sleep(1500);
            chip = run.Drop("6.arqc", ChipRead("00000000000000000000", "FFFF0000000000000009"));
            Assert.Equal("FFFF0000000000000009", (string)chip["KeySerialNumber"]);
        }
    }

    public class ServiceRuleTests
    {
        class ReaderRules : Service
        {
            /// <summary>
            /// matchDevice is reachable from a subclass; getCardTypeValue is private, so it is
            /// invoked through reflection on this instance.
            /// </summary>
            public byte CardTypeFor(string name)
            {
                matchDevice(name);
                return (byte)typeof(Service).GetMethod("getCardTypeValue", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(this, null);
            }
        }

        [Fact]
        public void ReaderNamesSetTheCardTypes()
        {
            var rules = new ReaderRules();
            // Of these names only B36A547 gives 0x01. DynaFlex, a lower-case b441 name and an
            // unknown name all give 0x03.
            Assert.Equal(0x01, rules.CardTypeFor("B36A547"));
            Assert.Equal(0x03, rules.CardTypeFor("DynaFlex II Go"));
            Assert.Equal(0x03, rules.CardTypeFor("b441789"));
            Assert.Equal(0x03, rules.CardTypeFor("unknown reader"));
        }

        [Fact]
        public void TokenizerUrlFollowsModeAndCCType()
        {
            // Live mode with an empty CCType gives the production host and the Gateway path
            // segment. Demo gives the staging host, with CCType as the segment. Mode is set back
            // to Local afterwards for the other tests.
            Registry.Set("Mode", "Live");
            Registry.Set("CCType", "");
            Assert.Equal("https://tokenizer.paygateway.example/Gateway/CCSwiperWCFService/CCSwiper.svc", Service.Get360TokenizerURL());
            Registry.Set("Mode", "Demo");
            Registry.Set("CCType", "Export");
            Assert.Equal("https://tokenizer-staging.paygateway.example/Export/CCSwiperWCFService/CCSwiper.svc", Service.Get360TokenizerURL());
            Registry.Set("Mode", "Local");
        }

        [Fact]
        public void RawHidReportGivesTracksKsnAndLast4()
        {
            // An 888-byte report: bytes 4 and 5 hold the track 1 and 2 lengths, 3 and 2. Track 1
            // starts at 0x8, track 2 at 0x78 and the KSN at 496. The masked track 1 starts at
            // 0x1FD with its length at 0x1FA, and Last4 comes from it. A 100-byte report throws
            // ApplicationException.
            byte[] report = new byte[888];
            report[4] = 3; report[5] = 2;
            new byte[] { 1, 2, 3 }.CopyTo(report, 0x8);
            new byte[] { 4, 5 }.CopyTo(report, 0x78);
            Enumerable.Range(1, 10).Select(i => (byte)i).ToArray().CopyTo(report, 496);
            byte[] masked = Encoding.ASCII.GetBytes("%B4111000000001234^DOE/JOHN^2512?");
            report[0x1FA] = (byte)masked.Length;
            masked.CopyTo(report, 0x1FD);

            var swipe = new CreditCardSwipe(report);
            Assert.Equal(new byte[] { 1, 2, 3 }, swipe.EncryptedTrack1);
            Assert.Equal(new byte[] { 4, 5 }, swipe.EncryptedTrack2);
            Assert.Equal(10, swipe.KSN[9]);
            Assert.Equal("1234", swipe.Last4);
            Assert.True(swipe.SuccessfulScan);
            Assert.Throws<ApplicationException>(() => new CreditCardSwipe(new byte[100]));
        }
    }
}
