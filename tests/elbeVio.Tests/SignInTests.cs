/*
 * Tests sign-in against a back end hosted in-process, checking what a granted or refused sign-in
 * leaves in the registry. xUnit builds a new instance for each test, so each test starts its own
 * host on port 18733 and Dispose closes it, freeing the port for the next test. The constructor
 * points the client at that host and clears earlier sign-in values before each test.
 */
using System;
using System.IO;
using elbeVio;
using SharedLibrary;
using syvaria.Tokenizer.TelsalioSwipeService;
using Xunit;

namespace Tests
{
    public class SignInTests : IDisposable
    {
        /// <summary>
        /// The host is started with a data file copied next to the test binaries and a new unique
        /// path under the temp folder for each test.
        /// </summary>
        readonly System.ServiceModel.ServiceHost backEnd = BackEnd.Program.Start(18733, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "backend-data.json"), Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()));

        public SignInTests()
        {
            Registry.SignIn("", "", "http://127.0.0.1:18733/Utility/scanner.svc");
            // These values are cleared so a sign-in from an earlier test cannot make the
            // refused-password test look signed in.
            foreach (string name in new[] { "RToken", "User", "InstanceName", "ClubCashDrawerID" })
                Registry.Set(name, null);
            Registry.Set("FacilityKey", "q83vEjRWeJASNFZ4kBI0VniQEjRWeJAS");
        }

        public void Dispose() { backEnd.Close(); }

        [Fact]
        public void GrantedTokenIsKeptWhereTheOtherPartsReadIt()
        {
            var status = SignIn.Request("desk@riverside.example", "desk-password");
            Assert.True(status.IsSignedIn);
            SignIn.Save(status.Token);

            Assert.True(CommonFunctions.IsSignedIn());
            // The secret and the user are stored encrypted, while the club number, name and
            // instance name are stored as plain text.
            Assert.Equal("riverside-secret", CommonFunctions.DecryptQueryString(RegistryHelper.ReadRegKey(RegistryHelper.RegKey.SecretKey)));
            Assert.Equal("desk@riverside.example", CommonFunctions.DecryptQueryString(RegistryHelper.ReadRegKey(RegistryHelper.RegKey.User)));
            Assert.Equal("1001", RegistryHelper.ReadRegKey(RegistryHelper.RegKey.ClubNum));
            Assert.Equal("Riverside Fitness", RegistryHelper.ReadRegKey(RegistryHelper.RegKey.ClubName));
            Assert.Equal("riverside", RegistryHelper.ReadRegKey(RegistryHelper.RegKey.InstanceName));
            string facilityKey = RegistryHelper.ReadRegKey(RegistryHelper.RegKey.FacilityKey);
            Assert.Equal("F-1001", Encryption.Decrypt(facilityKey, RegistryHelper.ReadRegKey(RegistryHelper.RegKey.FacilityID)));
            Assert.Equal("AUTH-1001", Encryption.Decrypt(facilityKey, RegistryHelper.ReadRegKey(RegistryHelper.RegKey.FacilityCode)));
            // When no drawer was stored, Save writes a plain "0".
            Assert.Equal("0", RegistryHelper.ReadRegKey(RegistryHelper.RegKey.ClubCashDrawerID));

            // A drawer the club already has is kept.
            RegistryHelper.WriteRegKey(RegistryHelper.RegKey.ClubCashDrawerID, CommonFunctions.EncryptQueryString("7"));
            // A second Save with an encrypted drawer "7" already stored leaves that value in
            // place.
            SignIn.Save(status.Token);
            Assert.Equal("7", CommonFunctions.DecryptQueryString(RegistryHelper.ReadRegKey(RegistryHelper.RegKey.ClubCashDrawerID)));
        }

        [Fact]
        public void WrongPasswordIsRefusedWithAReason()
        {
            // A refused request carries no token but does carry a reason, and nothing is saved.
            var status = SignIn.Request("desk@riverside.example", "guess");
            Assert.False(status.IsSignedIn);
            Assert.Null(status.Token);
            Assert.Equal("Invalid e-mail or password.", status.Reason);
            Assert.False(CommonFunctions.IsSignedIn());
        }
    }
}
