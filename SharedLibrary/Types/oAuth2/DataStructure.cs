/*
 * Data types for OAuth2-style sign-in. Token holds the access and refresh tokens, TokenRequest and
 * Client carry what is sent to obtain them, User describes the signed-in account, and Status
 * bundles the outcome. The parameterless Token constructor restores saved tokens from the registry
 * through RegistryHelper, and IsSignedIn checks them together with a user instance.
 */
using System;

namespace SharedLibrary.Types.oAuth2
{
    public class Token
    {
        public string access_token { get; set; }
        public int expires_in { get; set; }
        public string refresh_token { get; set; }
        public User user { get; set; }

        /// <summary>
        /// Reads the access token from the SecretKey value and the refresh token from the RToken
        /// value, and passes each through CommonFunctions.DecryptQueryString. expires_in is left at
        /// 0.
        /// </summary>
        public Token()
        {
            this.access_token = CommonFunctions.DecryptQueryString(RegistryHelper.ReadRegKey(RegistryHelper.RegKey.SecretKey), false);
            this.refresh_token = CommonFunctions.DecryptQueryString(RegistryHelper.ReadRegKey(RegistryHelper.RegKey.RToken), false);
            this.expires_in = 0;
        }

        public Token(string _access_token, string _refresh_token, int _expires_in = 0)
        {
            this.expires_in = _expires_in;
            this.access_token = _access_token;
            this.refresh_token = _refresh_token;
        }

        /// <summary>
        /// Both tokens must be non-empty. After that, either the attached user has an Instance or
        /// the User registry value is set. A null user falls through to the registry check, which
        /// costs one registry read per call.
        /// </summary>
        public bool IsSignedIn()
        {
            if (string.IsNullOrEmpty(access_token) || string.IsNullOrEmpty(refresh_token))
            {
                return false;
            }
            else if (!string.IsNullOrEmpty(user?.Instance) || !string.IsNullOrEmpty(RegistryHelper.ReadRegKey(RegistryHelper.RegKey.User)))
            {
                return true;
            }

            return false;
        }
    }

    public class TokenRequest
    {
        public string grant_type { get; set; }
        public string code { get; set; }
        public string refresh_token { get; set; }
        public string MachineName { get; set; }
        public string Browser { get; set; }
        public Client Client { get; set; }
    }

    public class User
    {
        public long UserID { get; set; }
        public string UserLoginEmail { get; set; }
        public long ClubID { get; set; }
        public string ClubNumber { get; set; }
        public string ClubName { get; set; }
        public string FacilityID { get; set; }
        public string FacilityAuthCode { get; set; }
        public long OEID { get; set; }
        public string Instance { get; set; }

        /// <summary>
        /// Set to local time when the object is constructed.
        /// </summary>
        public DateTime AuthTimestamp = DateTime.Now;

        /// <summary>
        /// Requires a positive UserID and ClubID, plus a non-empty ClubNumber, ClubName and
        /// Instance. The facility fields and the email are not checked.
        /// </summary>
        public bool IsValid()
        {
            if (this.UserID <= 0 || this.ClubID <= 0)
            {
                return false;
            }
            else if (this.UserID <= 0 || string.IsNullOrEmpty(this.ClubNumber) || string.IsNullOrEmpty(this.ClubName) || string.IsNullOrEmpty(this.Instance))
            {
                return false;
            }
            return true;
        }
    }

    public class Client
    {
        public Client(string id, string secret, string redirectUrl)
        {
            this.client_id = id;
            this.client_secret = secret;
            this.redirect_uri = redirectUrl;

        }

        public string client_id { get; set; }
        public string client_secret { get; set; }
        public string redirect_uri { get; set; }
    }

    public class Status
    {
        public bool IsSignedIn { get; set; }
        public bool IsValidUser { get; set; }
        public string Reason { get; set; }
        public Token Token { get; set; }
        public Status(bool _isSignedIn, bool _isValidUser, string _reason, Token _token)
        {
            this.IsSignedIn = _isSignedIn;
            this.IsValidUser = _isValidUser;
            this.Reason = _reason;
            this.Token = _token;
        }
    }



}
