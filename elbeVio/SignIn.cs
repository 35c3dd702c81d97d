/*
 * Request posts the e-mail and password as a JSON TokenRequest to the token path on the back end's
 * own host and returns the Status the service sends back, whether it grants or refuses. Save then
 * stores the token and the user's club values in the registry through RegistryHelper; Login checks
 * the Status between the two calls. No state is kept here between calls.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using SharedLibrary;
using SharedLibrary.Types.oAuth2;

namespace elbeVio
{
    /// <summary>
    /// Signs a user in at the sign-in service, beside the back end, and keeps what the other parts
    /// read from the token that it grants.
    /// </summary>
    public static class SignIn
    {
        public static string TokenUrl()
        {
            // The leading slash replaces the setting's whole path, so only its scheme, host and
            // port are kept; for example, a service path of /Utility/scanner.svc is dropped in
            // favour of /oauth2/token.
            return new Uri(new Uri(CommonFunctions.Get360UtilityWCFURL()), "/oauth2/token").ToString();
        }

        /// <summary>Asks for a token with the user's e-mail and password; a refusal comes back in Reason.</summary>
        public static Status Request(string email, string password)
        {
            var tokenRequest = new TokenRequest
            {
                grant_type = "password",
                Client = new Client(email, password, null),
                MachineName = Environment.MachineName,
                Browser = "elbeVio"
            };

            var request = (HttpWebRequest)WebRequest.Create(TokenUrl());
            request.Method = "POST";
            request.ContentType = "application/json; charset=utf-8";
            byte[] body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(tokenRequest));
            // The body must be written and the stream closed before GetResponse is called.
            using (Stream stream = request.GetRequestStream())
                stream.Write(body, 0, body.Length);
            try
            {
                using (var response = (HttpWebResponse)request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream()))
                    return JsonConvert.DeserializeObject<Status>(reader.ReadToEnd());
            }
            catch (WebException ex) when (ex.Response != null)
            {
                // A refusal such as 401 raises a WebException yet still carries a JSON Status, so
                // it is read like a success and its Reason reaches Login; when there is no
                // response at all, such as a failed connection or a timeout, the exception goes on
                // to the caller.
                using (var reader = new StreamReader(ex.Response.GetResponseStream()))
                    return JsonConvert.DeserializeObject<Status>(reader.ReadToEnd());
            }
        }

        /// <summary>Writes the signed-in user's values that the other parts read.</summary>
        public static void Save(Token token)
        {
            // The tokens and the e-mail are stored through EncryptQueryString; the club and
            // facility values are written as received.
            RegistryHelper.WriteRegKey(RegistryHelper.RegKey.SecretKey, CommonFunctions.EncryptQueryString(token.access_token));
            RegistryHelper.WriteRegKey(RegistryHelper.RegKey.RToken, CommonFunctions.EncryptQueryString(token.refresh_token));
            RegistryHelper.WriteRegKey(RegistryHelper.RegKey.User, CommonFunctions.EncryptQueryString(token.user.UserLoginEmail));
            RegistryHelper.WriteRegKey(RegistryHelper.RegKey.ClubNum, token.user.ClubNumber);
            RegistryHelper.WriteRegKey(RegistryHelper.RegKey.ClubName, token.user.ClubName);
            RegistryHelper.WriteRegKey(RegistryHelper.RegKey.FacilityID, token.user.FacilityID);
            RegistryHelper.WriteRegKey(RegistryHelper.RegKey.FacilityCode, token.user.FacilityAuthCode);
            RegistryHelper.WriteRegKey(RegistryHelper.RegKey.InstanceName, token.user.Instance);
            // Set to 0 only when no drawer id is stored yet, so a drawer registered earlier keeps
            // its id across sign-ins.
            if (string.IsNullOrWhiteSpace(RegistryHelper.ReadRegKey(RegistryHelper.RegKey.ClubCashDrawerID)))
                RegistryHelper.WriteRegKey(RegistryHelper.RegKey.ClubCashDrawerID, "0");
        }
    }
}
