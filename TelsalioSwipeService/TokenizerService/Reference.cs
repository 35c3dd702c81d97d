namespace syvaria.Tokenizer.TelsalioSwipeService.TokenizerService {
    using System.Runtime.Serialization;
    using System;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="BaseReceivedObject", Namespace="http://schemas.datacontract.org/2004/07/syvaria.Tokenizer.TokenizerObjects.WCFObjects" +
        "")]
    [System.SerializableAttribute()]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(CardSwipeReceivedObject))]
    public class BaseReceivedObject : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string CashDrawerIDField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string FacilityAuthCodeField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string FacilityIDField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private FacilityRegion FacilityRegionField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool IsDiagnosticLoggingOnField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int ProcessorMappingField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private ProcessorTypeProcessorTypeEnum ProcessorTypeField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string TokenizerTrackingIDField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string CashDrawerID {
            get {
                return this.CashDrawerIDField;
            }
            set {
                if ((object.ReferenceEquals(this.CashDrawerIDField, value) != true)) {
                    this.CashDrawerIDField = value;
                    this.RaisePropertyChanged("CashDrawerID");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string FacilityAuthCode {
            get {
                return this.FacilityAuthCodeField;
            }
            set {
                if ((object.ReferenceEquals(this.FacilityAuthCodeField, value) != true)) {
                    this.FacilityAuthCodeField = value;
                    this.RaisePropertyChanged("FacilityAuthCode");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string FacilityID {
            get {
                return this.FacilityIDField;
            }
            set {
                if ((object.ReferenceEquals(this.FacilityIDField, value) != true)) {
                    this.FacilityIDField = value;
                    this.RaisePropertyChanged("FacilityID");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public FacilityRegion FacilityRegion {
            get {
                return this.FacilityRegionField;
            }
            set {
                if ((this.FacilityRegionField.Equals(value) != true)) {
                    this.FacilityRegionField = value;
                    this.RaisePropertyChanged("FacilityRegion");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsDiagnosticLoggingOn {
            get {
                return this.IsDiagnosticLoggingOnField;
            }
            set {
                if ((this.IsDiagnosticLoggingOnField.Equals(value) != true)) {
                    this.IsDiagnosticLoggingOnField = value;
                    this.RaisePropertyChanged("IsDiagnosticLoggingOn");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int ProcessorMapping {
            get {
                return this.ProcessorMappingField;
            }
            set {
                if ((this.ProcessorMappingField.Equals(value) != true)) {
                    this.ProcessorMappingField = value;
                    this.RaisePropertyChanged("ProcessorMapping");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public ProcessorTypeProcessorTypeEnum ProcessorType {
            get {
                return this.ProcessorTypeField;
            }
            set {
                if ((this.ProcessorTypeField.Equals(value) != true)) {
                    this.ProcessorTypeField = value;
                    this.RaisePropertyChanged("ProcessorType");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string TokenizerTrackingID {
            get {
                return this.TokenizerTrackingIDField;
            }
            set {
                if ((object.ReferenceEquals(this.TokenizerTrackingIDField, value) != true)) {
                    this.TokenizerTrackingIDField = value;
                    this.RaisePropertyChanged("TokenizerTrackingID");
                }
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ProcessorType.ProcessorTypeEnum", Namespace="http://schemas.datacontract.org/2004/07/syvaria.Tokenizer.TokenizerObjects.Type" +
        "Enums")]
    public enum ProcessorTypeProcessorTypeEnum {
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ACH = 0,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CreditCard = 1,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Batch = 2,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="FacilityRegion", Namespace="http://schemas.datacontract.org/2004/07/syvaria.Tokenizer.TokenizerObjects.Type" +
        "Enums")]
    public enum FacilityRegion {
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Unspecified = 0,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        UnitedStates = 1,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Canada = 2,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Europe = 3,
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="BaseReturnObject", Namespace="http://schemas.datacontract.org/2004/07/syvaria.Tokenizer.TokenizerObjects.WCFObjects" +
        "")]
    [System.SerializableAttribute()]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(CardSwipeReturnObject))]
    public class BaseReturnObject : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private TokenizerResponseType TokenizerResponseTypeField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private TokenizerTransactionStatus TokenizerTransactionStatusField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public TokenizerResponseType TokenizerResponseType {
            get {
                return this.TokenizerResponseTypeField;
            }
            set {
                if ((this.TokenizerResponseTypeField.Equals(value) != true)) {
                    this.TokenizerResponseTypeField = value;
                    this.RaisePropertyChanged("TokenizerResponseType");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public TokenizerTransactionStatus TokenizerTransactionStatus {
            get {
                return this.TokenizerTransactionStatusField;
            }
            set {
                if ((this.TokenizerTransactionStatusField.Equals(value) != true)) {
                    this.TokenizerTransactionStatusField = value;
                    this.RaisePropertyChanged("TokenizerTransactionStatus");
                }
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="TokenizerResponseType", Namespace="http://schemas.datacontract.org/2004/07/syvaria.Tokenizer.TokenizerObjects.Type" +
        "Enums")]
    public enum TokenizerResponseType {
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Unspecified = 0,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        InvalidToken = 1,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        InvalidLogin = 2,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DeletedToken = 3,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        InvalidCC = 4,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        InvalidProcessor = 5,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        UnknownError = 6,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        InvalidReciprocityNewID = 7,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        InvalidReciprocityOldID = 8,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Success = 9,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MissingSaleID = 10,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        IncorrectProcessorID = 11,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ProcessorIDNotResolved = 12,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ErrorUploadingFile = 13,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ErrorEncryptingFile = 14,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SwipeNotFound = 15,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SwipeNotReceived = 16,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NotAllowedToCreateFacility = 17,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        IPAddressBlocked = 18,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        VOIDNotAllowed = 19,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        RefundNotAllowed = 20,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        HostIsUnreachable = 21,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MissingTransactionType = 22,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        InvalidRoutingNumber = 23,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="TokenizerTransactionStatus", Namespace="http://schemas.datacontract.org/2004/07/syvaria.Tokenizer.TokenizerObjects.Type" +
        "Enums")]
    public enum TokenizerTransactionStatus {
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Success = 0,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Failure = 1,
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="CardSwipeReceivedObject", Namespace="http://schemas.datacontract.org/2004/07/syvaria.Tokenizer.TokenizerObjects.WCFObjects" +
        "")]
    [System.SerializableAttribute()]
    public class CardSwipeReceivedObject : BaseReceivedObject {
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int CardSwipeWaitMSField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private byte[] EMVField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private byte[] KeySerialNumberField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string SaleIDField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private byte[] Track1Field;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private byte[] Track2Field;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int CardSwipeWaitMS {
            get {
                return this.CardSwipeWaitMSField;
            }
            set {
                if ((this.CardSwipeWaitMSField.Equals(value) != true)) {
                    this.CardSwipeWaitMSField = value;
                    this.RaisePropertyChanged("CardSwipeWaitMS");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public byte[] EMV {
            get {
                return this.EMVField;
            }
            set {
                if ((object.ReferenceEquals(this.EMVField, value) != true)) {
                    this.EMVField = value;
                    this.RaisePropertyChanged("EMV");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public byte[] KeySerialNumber {
            get {
                return this.KeySerialNumberField;
            }
            set {
                if ((object.ReferenceEquals(this.KeySerialNumberField, value) != true)) {
                    this.KeySerialNumberField = value;
                    this.RaisePropertyChanged("KeySerialNumber");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string SaleID {
            get {
                return this.SaleIDField;
            }
            set {
                if ((object.ReferenceEquals(this.SaleIDField, value) != true)) {
                    this.SaleIDField = value;
                    this.RaisePropertyChanged("SaleID");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public byte[] Track1 {
            get {
                return this.Track1Field;
            }
            set {
                if ((object.ReferenceEquals(this.Track1Field, value) != true)) {
                    this.Track1Field = value;
                    this.RaisePropertyChanged("Track1");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public byte[] Track2 {
            get {
                return this.Track2Field;
            }
            set {
                if ((object.ReferenceEquals(this.Track2Field, value) != true)) {
                    this.Track2Field = value;
                    this.RaisePropertyChanged("Track2");
                }
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="CreditCardType", Namespace="http://schemas.datacontract.org/2004/07/syvaria.Tokenizer.TokenizerObjects.Type" +
        "Enums")]
    public enum CreditCardType {
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AMEX = 0,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DISCOVER = 1,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MASTERCARD = 2,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        VISA = 3,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DINERSCLUB = 4,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        UNKNOWN = 5,
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="CardSwipeReturnObject", Namespace="http://schemas.datacontract.org/2004/07/syvaria.Tokenizer.TokenizerObjects.WCFObjects" +
        "")]
    [System.SerializableAttribute()]
    public class CardSwipeReturnObject : BaseReturnObject {
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool CardSwipeFoundField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private CreditCardType CreditCardTypeField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.DateTime ExpirationDateField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string Last4Field;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string NameOnAccountField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool CardSwipeFound {
            get {
                return this.CardSwipeFoundField;
            }
            set {
                if ((this.CardSwipeFoundField.Equals(value) != true)) {
                    this.CardSwipeFoundField = value;
                    this.RaisePropertyChanged("CardSwipeFound");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public CreditCardType CreditCardType {
            get {
                return this.CreditCardTypeField;
            }
            set {
                if ((this.CreditCardTypeField.Equals(value) != true)) {
                    this.CreditCardTypeField = value;
                    this.RaisePropertyChanged("CreditCardType");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.DateTime ExpirationDate {
            get {
                return this.ExpirationDateField;
            }
            set {
                if ((this.ExpirationDateField.Equals(value) != true)) {
                    this.ExpirationDateField = value;
                    this.RaisePropertyChanged("ExpirationDate");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Last4 {
            get {
                return this.Last4Field;
            }
            set {
                if ((object.ReferenceEquals(this.Last4Field, value) != true)) {
                    this.Last4Field = value;
                    this.RaisePropertyChanged("Last4");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string NameOnAccount {
            get {
                return this.NameOnAccountField;
            }
            set {
                if ((object.ReferenceEquals(this.NameOnAccountField, value) != true)) {
                    this.NameOnAccountField = value;
                    this.RaisePropertyChanged("NameOnAccount");
                }
            }
        }
    }
}

namespace syvaria.Tokenizer.TelsalioSwipeService.TokenizerService {
    using System.Runtime.Serialization;
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="TokenizerService.ICCSwiper")]
    public interface ICCSwiper {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICCSwiper/SendCardSwipe", ReplyAction="http://tempuri.org/ICCSwiper/SendCardSwipeResponse")]
        syvaria.Tokenizer.TelsalioSwipeService.TokenizerService.CardSwipeReturnObject SendCardSwipe(string str, syvaria.Tokenizer.TelsalioSwipeService.TokenizerService.CardSwipeReceivedObject obj);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICCSwiper/SendCardSwipe", ReplyAction="http://tempuri.org/ICCSwiper/SendCardSwipeResponse")]
        System.Threading.Tasks.Task<syvaria.Tokenizer.TelsalioSwipeService.TokenizerService.CardSwipeReturnObject> SendCardSwipeAsync(string str, syvaria.Tokenizer.TelsalioSwipeService.TokenizerService.CardSwipeReceivedObject obj);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICCSwiper/GetLatestServiceVersion", ReplyAction="http://tempuri.org/ICCSwiper/GetLatestServiceVersionResponse")]
        string GetLatestServiceVersion(string str);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICCSwiper/GetLatestServiceVersion", ReplyAction="http://tempuri.org/ICCSwiper/GetLatestServiceVersionResponse")]
        System.Threading.Tasks.Task<string> GetLatestServiceVersionAsync(string str);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICCSwiper/GetDownloadPathOfLatestVersion", ReplyAction="http://tempuri.org/ICCSwiper/GetDownloadPathOfLatestVersionResponse")]
        string GetDownloadPathOfLatestVersion(string str);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICCSwiper/GetDownloadPathOfLatestVersion", ReplyAction="http://tempuri.org/ICCSwiper/GetDownloadPathOfLatestVersionResponse")]
        System.Threading.Tasks.Task<string> GetDownloadPathOfLatestVersionAsync(string str);
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class CCSwiperClient : System.ServiceModel.ClientBase<ICCSwiper>, ICCSwiper {
        
        public CCSwiperClient() {
        }
        
        public CCSwiperClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public CCSwiperClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public CCSwiperClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public CCSwiperClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }

        public syvaria.Tokenizer.TelsalioSwipeService.TokenizerService.CardSwipeReturnObject SendCardSwipe(string str, syvaria.Tokenizer.TelsalioSwipeService.TokenizerService.CardSwipeReceivedObject obj) {
            return base.Channel.SendCardSwipe(str, obj);
        }

        public System.Threading.Tasks.Task<syvaria.Tokenizer.TelsalioSwipeService.TokenizerService.CardSwipeReturnObject> SendCardSwipeAsync(string str, syvaria.Tokenizer.TelsalioSwipeService.TokenizerService.CardSwipeReceivedObject obj) {
            return base.Channel.SendCardSwipeAsync(str, obj);
        }

        public string GetLatestServiceVersion(string str) {
            return base.Channel.GetLatestServiceVersion(str);
        }
        
        public System.Threading.Tasks.Task<string> GetLatestServiceVersionAsync(string str) {
            return base.Channel.GetLatestServiceVersionAsync(str);
        }
        
        public string GetDownloadPathOfLatestVersion(string str) {
            return base.Channel.GetDownloadPathOfLatestVersion(str);
        }
        
        public System.Threading.Tasks.Task<string> GetDownloadPathOfLatestVersionAsync(string str) {
            return base.Channel.GetDownloadPathOfLatestVersionAsync(str);
        }
    }
}
