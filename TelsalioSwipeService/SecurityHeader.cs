/*
 * Adds a WS-Security header to outgoing WCF messages. SecurityHeader reports the element name
 * Security in the secext namespace, and when WCF writes the header contents it serializes a
 * UsernameToken with XmlSerializer. The token's Username is read from the registry User value when
 * the header is constructed, so each new SecurityHeader picks up the current registry value.
 */
using System.ServiceModel.Channels;
using System.Xml;
using System.Xml.Serialization;
using SharedLibrary;

namespace syvaria.Tokenizer.TelsalioSwipeService
{
    class SecurityHeader : MessageHeader
    {
        private readonly UsernameToken _usernameToken;
        public SecurityHeader()
            : base()
        {
            _usernameToken = new UsernameToken();
        }
        public override string Name
        {
            get
            {
                return "Security";
            }
        }

        public override string Namespace
        {
            get
            {
                return "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";
            }
        }

        protected override void OnWriteHeaderContents(XmlDictionaryWriter writer, MessageVersion messageVersion)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(UsernameToken));
            serializer.Serialize(writer, _usernameToken);
        }
    }

    /// <summary>
    /// XmlRoot puts the serialized UsernameToken element in the same namespace as the enclosing
    /// Security header.
    /// </summary>
    [XmlRootAttribute(Namespace = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd")]
    public class UsernameToken
    {
        public string Username { get; set; }

        public UsernameToken()
        {
            Username = RegistryHelper.ReadRegKey(RegistryHelper.RegKey.User);
        }

    }
}
