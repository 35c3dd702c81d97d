/*
 * Gives tests one way to write service settings under Setting.RegistryPath, and a sign-in helper
 * that writes mode, back-end URL, club number and encrypted key.
 */
using System;
using SharedLibrary;

namespace Tests
{
    /// <summary>Writes a setting as the settings script does: upper-cased, replacing any other case.</summary>
    public static class Registry
    {
        /// <summary>
        /// Deletes every value whose name matches ignoring case, then writes the name upper-cased,
        /// so only one spelling remains. A null value only deletes, which tests use to clear a
        /// setting.
        /// </summary>
        public static void Set(string name, string value)
        {
            using (var key = RegistryHelper.GetLocalMachineRK().CreateSubKey(Setting.RegistryPath))
            {
                foreach (string other in key.GetValueNames())
                    if (string.Equals(other, name, StringComparison.OrdinalIgnoreCase))
                        key.DeleteValue(other);
                if (value != null)
                    key.SetValue(name.ToUpper(), value);
            }
        }

        public static void SignIn(string clubNumber, string secretKey, string backEndUrl)
        {
            Set("Mode", "Local");
            Set("WCFURL", backEndUrl);
            Set("ClubNum", clubNumber);
            Set("SecretKey", CommonFunctions.EncryptQueryString(secretKey));
        }
    }
}
