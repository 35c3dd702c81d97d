/*
 * Stand-in for the back end (the Utility WCF service). A console host, on 127.0.0.1 at the port
 * given on its command line, of the operations that the parts call, through SharedLibrary's
 * contracts. Its clubs, employees, members (of every club: the scanner applies reciprocity itself),
 * items (their Barcode is the UPC) and cash drawers come from backend-data.json; each request's
 * club number and secret key are checked against them, and a wrong pair gets an error and no
 * data. What it is sent (attendance files, settings, check-ins) it keeps in the folder "received";
 * a drawer it is sent is registered for the club for the run (a new one gets the club's next id, a
 * name that another drawer of the club has is answered -1).
 * Beside the service it answers the site's root (the programs' internet check),
 * /<folder>/Version.txt (the newest program version, from the data file) and, standing in for the
 * sign-in service, POST /oauth2/token: a user of the data file who gives the right e-mail and
 * password (TokenRequest.Client's id and secret) gets a token for the club, its facility id and code
 * encrypted under this machine's FacilityKey (the registry value stubs/settings.sh writes); others are refused.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.ServiceModel;
using System.Text;
using Newtonsoft.Json;
using SharedLibrary;
using SharedLibrary.BackEndService;
using SharedLibrary.Types.oAuth2;

namespace BackEnd
{
    public class Club
    {
        public string ClubNumber, ClubName, SecretKey, Instance, FacilityID, FacilityAuthCode;
        public bool MultipleCreditCardReader;
        public long ClubCashDrawerID;
        public EmployeesDetail[] Employees = new EmployeesDetail[0];
        public CustomerDetail[] Customers = new CustomerDetail[0];
        public ItemsDetail[] Items = new ItemsDetail[0];
        public List<Drawer> Drawers = new List<Drawer>();
        public SignInUser[] Users = new SignInUser[0];
    }

    public class SignInUser
    {
        public long UserID;
        public string Email, Password;
    }

    public class Drawer
    {
        public long ClubDrawerID;
        public string CashDrawerName;
    }

    public class Data
    {
        public string Version = "1.0.0";
        public Club[] Clubs = new Club[0];
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class BackEndService : IBarcodeScanner, ICashDrawer
    {
        public const string AuthError = "Invalid club number or secret key.";
        private readonly Data data;
        private readonly string received;

        public BackEndService(Data data, string received)
        {
            this.data = data;
            this.received = received;
            Directory.CreateDirectory(received);
        }

        private Club Authenticate(AuthRequest request)
        {
            return data.Clubs.FirstOrDefault(c => c.ClubNumber == request.ClubNumber && c.SecretKey == request.SecretKey);
        }

        private void Keep(string name, object sent)
        {
            lock (this)
                File.AppendAllText(Path.Combine(received, name), JsonConvert.SerializeObject(sent) + Environment.NewLine);
        }

        private CustomerBarcodeResult Check(Club club, CustomerDetail customer, string barcode)
        {
            var result = new CustomerBarcodeResult { Barcode = barcode, Result = "Access Denied" };
            if (customer == null)
                result.Reason = "Invalid Barcode.";
            else
            {
                result.CustomerName = customer.FirstName + " " + customer.LastName;
                if (customer.StatusID == 12 || customer.StatusID == 16)
                    result.Reason = "Terminated Member.";
                else if (customer.MembershipPlanContractEndDate < DateTime.UtcNow)
                    result.Reason = "Membership Expired.";
                else if (customer.IsAllowAccess != 1)
                    result.Reason = "Member's current status does not allow door access.";
                else if (customer.ClubNumber != club.ClubNumber && !customer.IsTransferable)
                    result.Reason = "Member's current membership does not allow reciprocity.";
                else
                {
                    result.Result = "Access Granted";
                    result.Reason = "N/A";
                }
            }
            Keep("checkins.log", new { club.ClubNumber, result.Barcode, result.Result, result.Reason, DateTime.UtcNow });
            return result;
        }

        private static UtilitySettingResponse ReaderSettings(Club club)
        {
            return new UtilitySettingResponse { ClubCashDrawerID = club.ClubCashDrawerID, MultipleCreditCardReader = club.MultipleCreditCardReader };
        }

        private IEnumerable<CustomerDetail> AllCustomers => data.Clubs.SelectMany(c => c.Customers);

        public CustomerDetailResponse GetCustomerDetailsByClubNumber(CustomerDetailRequest request)
        {
            Club club = Authenticate(request);
            return club == null ? new CustomerDetailResponse { Error = AuthError }
                : new CustomerDetailResponse { Customers = AllCustomers.ToArray() };
        }

        public CustomerBarcodeValidationResponse ValidateCustomerByBarcode(CustomerBarcodeValidationRequest request)
        {
            Club club = Authenticate(request);
            return club == null ? new CustomerBarcodeValidationResponse { Error = AuthError }
                : new CustomerBarcodeValidationResponse { Result = Check(club, AllCustomers.FirstOrDefault(c => c.Barcode == request.Barcode), request.Barcode) };
        }

        public CustomerFmdValidationResponse ValidateCustomerByFmd(CustomerFmdValidationRequest request)
        {
            Club club = Authenticate(request);
            if (club == null)
                return new CustomerFmdValidationResponse { Error = AuthError };
            CustomerDetail customer = string.IsNullOrEmpty(request.RegistrationFmd) ? null : AllCustomers.FirstOrDefault(c => c.Fmd == request.RegistrationFmd);
            return new CustomerFmdValidationResponse { Result = Check(club, customer, customer?.Barcode) };
        }

        public ItemsResponse GetItemDetailsByUPCCode(ItemsRequest request)
        {
            Club club = Authenticate(request);
            if (club == null)
                return new ItemsResponse { Error = AuthError };
            ItemsDetail item = club.Items.FirstOrDefault(i => i.Barcode == request.UPCCode);
            return new ItemsResponse { Items = new ItemsDetail[] { item ?? new ItemsDetail { Barcode = request.UPCCode, Result = "Access Denied", Reason = "Invalid Barcode." } } };
        }

        public CustomerAttendanceFileUploadResponse UploadAttendanceFile(CustomerAttendanceFileUploadRequest request)
        {
            Club club = Authenticate(request);
            if (club == null)
                return new CustomerAttendanceFileUploadResponse { Error = AuthError };
            string folder = Path.Combine(received, "attendance", club.ClubNumber);
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(Path.Combine(folder, DateTime.UtcNow.ToString("yyyyMMddHHmmssfff") + "_" + Path.GetFileName(request.FileName)), request.Bytes ?? new byte[0]);
            return new CustomerAttendanceFileUploadResponse { Error = "File Uploaded", IsFileUploaded = true };
        }

        public UtilitySettingResponse UpdateClub360UtilitySettings(UtilitySettingRequest request)
        {
            Club club = Authenticate(request);
            if (club == null)
                return new UtilitySettingResponse { Error = AuthError };
            Keep("settings.log", request);
            return ReaderSettings(club);
        }

        public EmployeesResponse GetAllUserPermissionRequest(AuthRequest request)
        {
            Club club = Authenticate(request);
            return club == null ? new EmployeesResponse { Error = AuthError } : new EmployeesResponse { Employees = club.Employees };
        }

        public UtilitySettingResponse GetMultipleCreditCardReader(AuthRequest request)
        {
            Club club = Authenticate(request);
            return club == null ? new UtilitySettingResponse { Error = AuthError }
                : ReaderSettings(club);
        }

        public UtilitySettingResponse UpdateUserPermissionRequest(EmployeesDetailRequest request)
        {
            Club club = Authenticate(request);
            if (club == null)
                return new UtilitySettingResponse { Error = AuthError };
            Keep("drawers.log", request);
            UtilitySettingResponse response = ReaderSettings(club);
            lock (club)
            {
                long.TryParse(request.ClubDrawerID, out long id);
                Drawer drawer = club.Drawers.FirstOrDefault(d => id > 0 && d.ClubDrawerID == id);
                if (club.Drawers.Any(d => d != drawer && string.Equals(d.CashDrawerName, request.CashDrawerName, StringComparison.OrdinalIgnoreCase)))
                {
                    response.ClubCashDrawerID = -1;
                    return response;
                }
                if (drawer == null)
                    club.Drawers.Add(drawer = new Drawer { ClubDrawerID = id > 0 ? id : club.Drawers.Select(d => d.ClubDrawerID).DefaultIfEmpty(0).Max() + 1 });
                drawer.CashDrawerName = request.CashDrawerName;
                response.ClubCashDrawerID = drawer.ClubDrawerID;
            }
            return response;
        }
    }

    public static class Program
    {
        /// <summary>Hosts the service; returned host serves until closed.</summary>
        public static ServiceHost Start(int port, string dataFile, string received)
        {
            var data = JsonConvert.DeserializeObject<Data>(File.ReadAllText(dataFile));
            var site = new HttpListener();
            site.Prefixes.Add("http://+:" + port + "/");
            site.Start();
            site.BeginGetContext(Serve, Tuple.Create(site, data));
            var service = new BackEndService(data, received);
            var host = new ServiceHost(service, new Uri("http://127.0.0.1:" + port + "/Utility/scanner.svc"));
            var binding = new BasicHttpBinding { MaxReceivedMessageSize = int.MaxValue };
            host.AddServiceEndpoint(typeof(IBarcodeScanner), binding, "");
            host.AddServiceEndpoint(typeof(ICashDrawer), binding, "");
            host.Closed += (sender, e) => site.Close();
            host.Open();
            return host;
        }

        private static void Serve(IAsyncResult result)
        {
            var state = (Tuple<HttpListener, Data>)result.AsyncState;
            HttpListenerContext context;
            try { context = state.Item1.EndGetContext(result); }
            catch (Exception) { return; }
            state.Item1.BeginGetContext(Serve, state);

            string path = context.Request.Url.AbsolutePath;
            if (path == "/oauth2/token" && context.Request.HttpMethod == "POST")
            {
                SignIn(context, state.Item2);
                return;
            }
            byte[] body = Encoding.UTF8.GetBytes(path == "/" ? "Back end" : path.EndsWith("/Version.txt") ? state.Item2.Version : "Not found");
            context.Response.StatusCode = path == "/" || path.EndsWith("/Version.txt") ? 200 : 404;
            if (context.Request.HttpMethod != "HEAD")
                context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        private static void SignIn(HttpListenerContext context, Data data)
        {
            TokenRequest request;
            using (var reader = new StreamReader(context.Request.InputStream))
                request = JsonConvert.DeserializeObject<TokenRequest>(reader.ReadToEnd());
            var found = data.Clubs.SelectMany(c => c.Users.Select(u => new { club = c, user = u }))
                .FirstOrDefault(f => request?.grant_type == "password" && f.user.Email == request.Client?.client_id && f.user.Password == request.Client?.client_secret);

            Status status = found == null ? new Status(false, false, "Invalid e-mail or password.", null)
                : new Status(true, true, null, new Token(found.club.SecretKey, Guid.NewGuid().ToString("N"), 3600)
                {
                    user = new User
                    {
                        UserID = found.user.UserID, UserLoginEmail = found.user.Email, ClubID = long.Parse(found.club.ClubNumber),
                        ClubNumber = found.club.ClubNumber, ClubName = found.club.ClubName, Instance = found.club.Instance,
                        FacilityID = ForFacility(found.club.FacilityID), FacilityAuthCode = ForFacility(found.club.FacilityAuthCode)
                    }
                });
            byte[] body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(status));
            context.Response.StatusCode = found == null ? 401 : 200;
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        /// <summary>Encrypts as the parts' Encryption.Decrypt reads back under this machine's FacilityKey
        /// (also what stubs/settings.sh stores for its fac: values).</summary>
        public static string ForFacility(string text)
        {
            var key = new byte[16];
            Array.Copy(new SHA256Managed().ComputeHash(Convert.FromBase64String(RegistryHelper.ReadRegKey(RegistryHelper.RegKey.FacilityKey) ?? "")), key, 16);
            using (var des = new TripleDESCryptoServiceProvider { Key = key, IV = new byte[] { 0x00, 0x04, 0x30, 0x02, 0x11, 0x00, 0x00, 0x00 } })
            {
                byte[] plain = Encoding.Unicode.GetBytes(text);
                return Convert.ToBase64String(des.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length));
            }
        }

        public static void Main(string[] args)
        {
            string here = AppDomain.CurrentDomain.BaseDirectory;
            int port = args.Length > 0 ? int.Parse(args[0]) : 8733;
            using (Start(port, args.Length > 1 ? args[1] : Path.Combine(here, "backend-data.json"), args.Length > 2 ? args[2] : Path.Combine(here, "received")))
            {
                Console.WriteLine("Back end on http://127.0.0.1:" + port + "/Utility/scanner.svc");
                System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
            }
        }
    }
}
