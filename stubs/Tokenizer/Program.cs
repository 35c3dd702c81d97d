/*
 * Stand-in for the card tokenizer (the CCSwiper WCF service). A console host of SendCardSwipe on
 * 127.0.0.1 (port from the command line, plain HTTP; stubs/tls.sh puts TLS and the tokenizer's host
 * names in front of it). It keeps each swipe it receives, with the user name of its WS-Security
 * header, in received/swipes.log and answers from it: a failure when the facility fields or the
 * card data are missing, else success with the last four digits of the card number that track 2
 * carries.
 */
using System;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Dispatcher;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Newtonsoft.Json;
using syvaria.Tokenizer.TelsalioSwipeService.TokenizerService;

namespace Tokenizer
{
    [ServiceContract(Name = "ICCSwiper", Namespace = "http://tempuri.org/")]
    public interface ICCSwiperService
    {
        [OperationContract(Action = "http://tempuri.org/ICCSwiper/SendCardSwipe", ReplyAction = "http://tempuri.org/ICCSwiper/SendCardSwipeResponse")]
        CardSwipeReturnObject SendCardSwipe(string str, CardSwipeReceivedObject obj);
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, AddressFilterMode = AddressFilterMode.Any)]
    public class CCSwiper : ICCSwiperService
    {
        private readonly string received;

        public CCSwiper(string received)
        {
            this.received = received;
            Directory.CreateDirectory(received);
        }

        private static string Hex(byte[] data)
        {
            return data == null ? null : string.Concat(data.Select(b => b.ToString("X2")));
        }

        private static string User()
        {
            int header = OperationContext.Current.IncomingMessageHeaders.FindHeader("Security", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd");
            return header < 0 ? null : XElement.Load(OperationContext.Current.IncomingMessageHeaders.GetReaderAtHeader(header)).Descendants().FirstOrDefault(e => e.Name.LocalName == "Username")?.Value;
        }

        public CardSwipeReturnObject SendCardSwipe(string str, CardSwipeReceivedObject obj)
        {
            string user = User();
            lock (this)
                File.AppendAllText(Path.Combine(received, "swipes.log"), JsonConvert.SerializeObject(new
                {
                    Received = DateTime.UtcNow, User = user, obj.FacilityID, obj.FacilityAuthCode, obj.CashDrawerID, obj.CardSwipeWaitMS,
                    Track1 = Hex(obj.Track1), Track2 = Hex(obj.Track2), KeySerialNumber = Hex(obj.KeySerialNumber), EMV = Hex(obj.EMV)
                }) + Environment.NewLine);

            var result = new CardSwipeReturnObject { TokenizerTransactionStatus = TokenizerTransactionStatus.Failure };
            bool hasCard = (obj.Track1?.Length > 0 || obj.Track2?.Length > 0 || obj.EMV?.Length > 0) && obj.KeySerialNumber?.Length > 0;
            if (string.IsNullOrWhiteSpace(obj.FacilityID) || string.IsNullOrWhiteSpace(obj.FacilityAuthCode))
                result.TokenizerResponseType = TokenizerResponseType.InvalidLogin;
            else if (!hasCard)
                result.TokenizerResponseType = TokenizerResponseType.InvalidCC;
            else
            {
                Match pan = Regex.Match(Encoding.ASCII.GetString(obj.Track2 ?? new byte[0]), @";?(\d{12,19})=");
                result.TokenizerTransactionStatus = TokenizerTransactionStatus.Success;
                result.CardSwipeFound = true;
                result.Last4 = pan.Success ? pan.Groups[1].Value.Substring(pan.Groups[1].Value.Length - 4) : string.Empty;
            }
            return result;
        }
    }

    public static class Program
    {
        public static ServiceHost Start(int port, string received)
        {
            var host = new ServiceHost(new CCSwiper(received), new Uri("http://127.0.0.1:" + port + "/"));
            var binding = new BasicHttpBinding { MaxReceivedMessageSize = int.MaxValue };
            host.AddServiceEndpoint(typeof(ICCSwiperService), binding, "");
            host.Open();
            // one endpoint for both paths (Gateway/ and Export/): Mono's listener serves only one path a port
            foreach (ChannelDispatcher dispatcher in host.ChannelDispatchers)
                dispatcher.Endpoints[0].AddressFilter = new MatchAllMessageFilter();
            return host;
        }

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8744;
            using (Start(port, args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "received")))
            {
                Console.WriteLine("Tokenizer on http://127.0.0.1:" + port + "/");
                System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
            }
        }
    }
}
