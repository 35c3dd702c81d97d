/*
 * Tests SharedLibrary helpers directly on the local machine, with no fixture or teardown. They
 * cover query-string encryption, registry settings and their watcher, back-end URL choice, machine
 * IP lookup, sign-in checks, shortcut and startup entries, website removal, the cash drawer
 * without a device and fingerprint identification. The tests read and write the same registry key,
 * so parallel running is disabled. Each test first writes the values it depends on, because
 * settings left by one test stay for the next.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using DPUruNet;
using Microsoft.Web.Administration;
using SharedLibrary;
using SharedLibrary.Types.FingerPrint;
using SharedLibrary.Types.oAuth2;
using SharedLibrary.USBDevices;
using Xunit;
using RegKey = SharedLibrary.RegistryHelper.RegKey;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SharedLibrary.Tests
{
    public class SharedLibraryTests
    {
        [Fact]
        public void QueryStringsRoundTripAndBadInputDecryptsToEmpty()
        {
            string secret = "key with spaces & symbols/+=";
            string encrypted = CommonFunctions.EncryptQueryString(secret);
            Assert.NotEqual(secret, encrypted);
            Assert.Equal(secret, CommonFunctions.DecryptQueryString(encrypted));
            // Text that is not valid encrypted input, such as 0 or non-base64, decrypts to an
            // empty string instead of throwing.
            Assert.Equal(string.Empty, CommonFunctions.DecryptQueryString("0"));
            Assert.Equal(string.Empty, CommonFunctions.DecryptQueryString("not base64 at all"));
        }

        [Fact]
        public void SettingWrittenUnderEnumNameIsReadBackAndAnUpperCasedOneToo()
        {
            RegistryHelper.WriteRegKey(RegKey.CashDrawerName, "Front desk");
            Assert.Equal("Front desk", RegistryHelper.ReadRegKey(RegKey.CashDrawerName));

            // Replacing the value with an upper-case name shows that ReadRegKey also finds the
            // form Registry.Set writes.
            using (var key = RegistryHelper.GetLocalMachineRK().CreateSubKey(Setting.RegistryPath))
            {
                key.DeleteValue("CashDrawerName", false);
                key.SetValue("CASHDRAWERNAME", "Upper");
            }
            Assert.Equal("Upper", RegistryHelper.ReadRegKey(RegKey.CashDrawerName));
        }

        [Fact]
        public void RegistryWatcherCallsBackOnChange()
        {
            RegistryHelper.WriteRegKey(RegKey.InitiateCCReadDT, "before");
            bool started = false;
            int calls = 0;
            // started comes back through ref. The 800 ms pause shows the existing value does not
            // fire the watcher, and a changed value then gives exactly one call within 4 seconds.
            RegistryHelper.RegistryWatcher(ref started, RegKey.InitiateCCReadDT, () => Interlocked.Increment(ref calls), false);
            Assert.True(started);
            Thread.Sleep(800);
            Assert.Equal(0, calls);
            RegistryHelper.WriteRegKey(RegKey.InitiateCCReadDT, DateTime.Now.ToString("o"));
            for (int i = 0; i < 40 && calls == 0; i++) Thread.Sleep(100);
            Assert.Equal(1, calls);
        }

        [Fact]
        public void BackEndUrlFollowsModeAndInstance()
        {
            // In Local mode the WCFURL setting is returned unchanged. In Live mode the host comes
            // from InstanceName, with a whitespace instance falling back to a default host, and
            // the endpoint uses transport security.
            RegistryHelper.WriteRegKey(RegKey.Mode, "Local");
            RegistryHelper.WriteRegKey(RegKey.WCFURL, "http://127.0.0.1:8733/Utility/scanner.svc");
            Assert.Equal("http://127.0.0.1:8733/Utility/scanner.svc", CommonFunctions.Get360UtilityWCFURL());

            RegistryHelper.WriteRegKey(RegKey.Mode, "Live");
            RegistryHelper.WriteRegKey(RegKey.InstanceName, " ");
            Assert.Equal("https://igo360.syvaria.example/Utility/scanner.svc", CommonFunctions.Get360UtilityWCFURL());
            RegistryHelper.WriteRegKey(RegKey.InstanceName, "club7");
            Assert.Equal("https://club7.syvaria.example/Utility/scanner.svc", CommonFunctions.Get360UtilityWCFURL());
            var binding = (System.ServiceModel.BasicHttpBinding)CommonFunctionsWCF.GetCashDrawerEndPoint().Endpoint.Binding;
            Assert.Equal(System.ServiceModel.BasicHttpSecurityMode.Transport, binding.Security.Mode);
        }

        [Fact]
        public void MachineIpComesFromTheSettingOrIsLookedUpAndStored()
        {
            // A stored IP is returned unchanged. An empty one makes GetMachineIP look up an
            // address and write it back into the IP setting.
            RegistryHelper.WriteRegKey(RegKey.IP, "127.0.0.5");
            Assert.Equal("127.0.0.5", CommonFunctions.GetMachineIP());
            RegistryHelper.WriteRegKey(RegKey.IP, "");
            string ip = CommonFunctions.GetMachineIP();
            Assert.False(string.IsNullOrEmpty(ip));
            Assert.Equal(ip, RegistryHelper.ReadRegKey(RegKey.IP));
        }

        [Fact]
        public void SignedInNeedsTokensAndInstanceOrUser()
        {
            // CommonFunctions.IsSignedIn needs both SecretKey and RToken. Token reads both
            // decrypted and also needs a user, given either as an object with an Instance or
            // through the User setting; the InstanceName setting alone is not enough.
            RegistryHelper.WriteRegKey(RegKey.SecretKey, CommonFunctions.EncryptQueryString("access"));
            RegistryHelper.WriteRegKey(RegKey.RToken, "");
            RegistryHelper.WriteRegKey(RegKey.InstanceName, "club7");
            RegistryHelper.WriteRegKey(RegKey.User, "");
            Assert.False(CommonFunctions.IsSignedIn());
            Assert.False(new Token().IsSignedIn());

            RegistryHelper.WriteRegKey(RegKey.RToken, CommonFunctions.EncryptQueryString("refresh"));
            Assert.True(CommonFunctions.IsSignedIn());
            var token = new Token();
            Assert.Equal("access", token.access_token);
            Assert.Equal("refresh", token.refresh_token);
            Assert.False(token.IsSignedIn());
            token.user = new User { Instance = "club7" };
            Assert.True(token.IsSignedIn());
            RegistryHelper.WriteRegKey(RegKey.User, CommonFunctions.EncryptQueryString("desk@club.example"));
            Assert.True(new Token().IsSignedIn());
        }

        [Fact]
        public void ShortcutAndStartupEntryPointAtTheProgram()
        {
            string link = Path.Combine(Path.GetTempPath(), "scanner.lnk");
            // The checks are loose: header size 0x4C at offset 0, and the target path as
            // single-byte text. Scanner is searched as UTF-16 decoded from both offset 0 and
            // offset 1, so it is found at either byte alignment.
            Types.Shortcut.Create(link, @"C:\iGO360\BarcodeScannerWPF.exe", "-tray", @"C:\iGO360", "Scanner", null, null);
            byte[] bytes = File.ReadAllBytes(link);
            Assert.Equal(0x4C, BitConverter.ToInt32(bytes, 0));
            string text = System.Text.Encoding.Default.GetString(bytes);
            Assert.Contains(@"C:\iGO360\BarcodeScannerWPF.exe", text);
            Assert.Contains("Scanner", System.Text.Encoding.Unicode.GetString(bytes) + System.Text.Encoding.Unicode.GetString(bytes, 1, bytes.Length - 1));

            // Ensures the Run key exists before SetStartup stores the quoted program path under
            // Setting.ExeShortcutPath.
            RegistryHelper.GetLocalMachineRK().CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run").Dispose();
            CommonFunctions.SetStartup();
            using (var key = RegistryHelper.GetLocalMachineRK().OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run"))
                Assert.Equal("\"" + Setting.ExeShortcutPath + "BarcodeScannerWPF.exe\"", key.GetValue("iGo360 Barcode Scanner"));
        }

        [Fact]
        public void WebsiteIsFoundAndRemovedWithItsPool()
        {
            // Setting the static ConfigPath to a new unique file keeps the test's sites and pools
            // apart from any other configuration. Removing the site also removes its pool, leaving
            // none.
            ServerManager.ConfigPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            var manager = new ServerManager();
            manager.ApplicationPools.Add(Setting.WebsiteName);
            manager.Sites.Add(Setting.WebsiteName, "http", "*:8080:", Setting.WebsitePhyPath);
            manager.CommitChanges();

            Assert.True(CommonFunctions.IsWebsiteExists(Setting.WebsiteName));
            CommonFunctions.RemoveWebsiteinIIS(Setting.WebsiteName);
            Assert.False(CommonFunctions.IsWebsiteExists(Setting.WebsiteName));
            Assert.Empty(new ServerManager().ApplicationPools);
        }

        [Fact]
        public void OpeningTheDrawerWithNoDeviceAnswersFalse()
        {
            // With no drawer device present, opening answers false and DeviceExists stays false,
            // and no exception is thrown.
            Assert.False(USBSingleton.Instance.CashDrawer.OpenCashDrawer());
            Assert.False(USBSingleton.Instance.CashDrawer.DeviceExists);
        }

        [Fact]
        public void IdentificationWithoutReaderFailsAndACaptureMatchesTheSameTemplate()
        {
            // With the FingerPrintReader setting at 0, no readers are listed, so nothing is
            // capturing and response.success starts false.
            RegistryHelper.WriteRegKey(RegKey.FingerPrintReader, "0");
            var reader = new FPReader();
            Assert.Empty(reader.Readers);
            var fmds = new Dictionary<int, Fmd>
            {
                { 0, new Fmd(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 }, Constants.Formats.Fmd.DP_VERIFICATION) },
                { 1, new Fmd(new byte[] { 9, 9, 9, 9, 9, 9, 9, 9, 9, 9 }, Constants.Formats.Fmd.DP_VERIFICATION) },
            };
            int[][] found = null;
            // The callback receives the matching indexes. A capture equal to template 1 yields
            // index 1 first. A capture matching neither gives an empty array and still counts as
            // success. A failed capture's ResultCode becomes the error text.
            var identify = new FPIdentify(reader, fmds, (all, indexes, scanned) => found = indexes);
            Assert.False(reader.isCapturing);
            Assert.False(reader.response.success);

            identify.OnCaptured(new CaptureResult { Data = new Fid(new byte[] { 9, 9, 9, 9, 9, 9, 9, 9, 9, 9 }) });
            Assert.True(reader.response.success);
            Assert.Equal(1, found[0][0]);

            found = null;
            // Differs from template 0 only in its last byte (0 against 10), which is enough for no
            // match.
            identify.OnCaptured(new CaptureResult { Data = new Fid(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 0 }) });
            Assert.True(reader.response.success);
            Assert.Empty(found);

            identify.OnCaptured(new CaptureResult { ResultCode = Constants.ResultCode.DP_DEVICE_FAILURE });
            Assert.False(reader.response.success);
            Assert.Equal("DP_DEVICE_FAILURE", reader.response.error);
        }
    }
}
