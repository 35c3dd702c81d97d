/*
 * Each factory reads the URL again and returns a new client that the caller must close; both
 * clients share that one address and the same binding setup.
 */
using System;
using System.ServiceModel;
using SharedLibrary.BackEndService;

namespace SharedLibrary
{
    /// <summary>
    /// Builds the back end's clients on Get360UtilityWCFURL, with a BasicHttpBinding whose
    /// security follows the URL's scheme.
    /// </summary>
    public static class CommonFunctionsWCF
    {
        private static BasicHttpBinding GetBinding(Uri url)
        {
            // https gets Transport security, that is TLS; any other scheme gets None.
            BasicHttpBinding binding = new BasicHttpBinding(url.Scheme == Uri.UriSchemeHttps ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None);
            // The limits are raised from WCF's 64 KB default, so large replies such as a whole
            // member list are read in full instead of failing.
            binding.MaxReceivedMessageSize = int.MaxValue;
            binding.ReaderQuotas.MaxArrayLength = int.MaxValue;
            binding.ReaderQuotas.MaxStringContentLength = int.MaxValue;
            return binding;
        }

        public static BarcodeScannerClient GetBarcodeScannerEndPoint()
        {
            // new Uri throws on a null or relative URL, before any client exists.
            Uri url = new Uri(CommonFunctions.Get360UtilityWCFURL());
            return new BarcodeScannerClient(GetBinding(url), new EndpointAddress(url));
        }

        public static CashDrawerClient GetCashDrawerEndPoint()
        {
            Uri url = new Uri(CommonFunctions.Get360UtilityWCFURL());
            return new CashDrawerClient(GetBinding(url), new EndpointAddress(url));
        }
    }
}
