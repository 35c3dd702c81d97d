using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.Serialization.Json;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace SharedLibrary.BackEndService
{
    [DataContract(Name = "UtilitySetting.Request", Namespace = "http://schemas.datacontract.org/2004/07/BarcodeScannerWCF")]
    [DebuggerStepThrough]
    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [Serializable]
    public class UtilitySettingRequest : AuthRequest
    {
        [OptionalField]
        private string BarcodeScannerField;

        [OptionalField]
        private string CashDrawerField;

        [OptionalField]
        private string CashDrawerNameField;

        [OptionalField]
        private string ClubCashDrawerIDField;

        [OptionalField]
        private string ClubNameField;

        [OptionalField]
        private string CreditCardSwiperField;

        [OptionalField]
        private string DoorAccessComPortField;

        [OptionalField]
        private string DoorAccessEnabledField;

        [OptionalField]
        private string DoorAccessOpenSecondsField;

        [OptionalField]
        private string FacilityCodeField;

        [OptionalField]
        private string FacilityIDField;

        [OptionalField]
        private string FacilityKeyField;

        [OptionalField]
        private Guid IDField;

        [OptionalField]
        private string IPField;

        [OptionalField]
        private string PortField;

        [OptionalField]
        private string ProductIDField;

        [OptionalField]
        private string ReceiptCopiesField;

        [OptionalField]
        private string ReceiptFooterField;

        [OptionalField]
        private string ReceiptPrinterField;

        [OptionalField]
        private string VendorIDField;

        [OptionalField]
        private string VersionField;

        [DataMember]
        public string BarcodeScanner
        {
            get
            {
                return BarcodeScannerField;
            }
            set
            {
                if ((object.ReferenceEquals(BarcodeScannerField, value) != true))
                {
                    BarcodeScannerField = value;
                    RaisePropertyChanged("BarcodeScanner");
                }
            }
        }

        [DataMember]
        public string CashDrawer
        {
            get
            {
                return CashDrawerField;
            }
            set
            {
                if ((object.ReferenceEquals(CashDrawerField, value) != true))
                {
                    CashDrawerField = value;
                    RaisePropertyChanged("CashDrawer");
                }
            }
        }

        [DataMember]
        public string CashDrawerName
        {
            get
            {
                return CashDrawerNameField;
            }
            set
            {
                if ((object.ReferenceEquals(CashDrawerNameField, value) != true))
                {
                    CashDrawerNameField = value;
                    RaisePropertyChanged("CashDrawerName");
                }
            }
        }

        [DataMember]
        public string ClubCashDrawerID
        {
            get
            {
                return ClubCashDrawerIDField;
            }
            set
            {
                if ((object.ReferenceEquals(ClubCashDrawerIDField, value) != true))
                {
                    ClubCashDrawerIDField = value;
                    RaisePropertyChanged("ClubCashDrawerID");
                }
            }
        }

        [DataMember]
        public string ClubName
        {
            get
            {
                return ClubNameField;
            }
            set
            {
                if ((object.ReferenceEquals(ClubNameField, value) != true))
                {
                    ClubNameField = value;
                    RaisePropertyChanged("ClubName");
                }
            }
        }

        [DataMember]
        public string CreditCardSwiper
        {
            get
            {
                return CreditCardSwiperField;
            }
            set
            {
                if ((object.ReferenceEquals(CreditCardSwiperField, value) != true))
                {
                    CreditCardSwiperField = value;
                    RaisePropertyChanged("CreditCardSwiper");
                }
            }
        }

        [DataMember]
        public string DoorAccessComPort
        {
            get
            {
                return DoorAccessComPortField;
            }
            set
            {
                if ((object.ReferenceEquals(DoorAccessComPortField, value) != true))
                {
                    DoorAccessComPortField = value;
                    RaisePropertyChanged("DoorAccessComPort");
                }
            }
        }

        [DataMember]
        public string DoorAccessEnabled
        {
            get
            {
                return DoorAccessEnabledField;
            }
            set
            {
                if ((object.ReferenceEquals(DoorAccessEnabledField, value) != true))
                {
                    DoorAccessEnabledField = value;
                    RaisePropertyChanged("DoorAccessEnabled");
                }
            }
        }

        [DataMember]
        public string DoorAccessOpenSeconds
        {
            get
            {
                return DoorAccessOpenSecondsField;
            }
            set
            {
                if ((object.ReferenceEquals(DoorAccessOpenSecondsField, value) != true))
                {
                    DoorAccessOpenSecondsField = value;
                    RaisePropertyChanged("DoorAccessOpenSeconds");
                }
            }
        }

        [DataMember]
        public string FacilityCode
        {
            get
            {
                return FacilityCodeField;
            }
            set
            {
                if ((object.ReferenceEquals(FacilityCodeField, value) != true))
                {
                    FacilityCodeField = value;
                    RaisePropertyChanged("FacilityCode");
                }
            }
        }

        [DataMember]
        public string FacilityID
        {
            get
            {
                return FacilityIDField;
            }
            set
            {
                if ((object.ReferenceEquals(FacilityIDField, value) != true))
                {
                    FacilityIDField = value;
                    RaisePropertyChanged("FacilityID");
                }
            }
        }

        [DataMember]
        public string FacilityKey
        {
            get
            {
                return FacilityKeyField;
            }
            set
            {
                if ((object.ReferenceEquals(FacilityKeyField, value) != true))
                {
                    FacilityKeyField = value;
                    RaisePropertyChanged("FacilityKey");
                }
            }
        }

        [DataMember]
        public Guid ID
        {
            get
            {
                return IDField;
            }
            set
            {
                if ((IDField.Equals(value) != true))
                {
                    IDField = value;
                    RaisePropertyChanged("ID");
                }
            }
        }

        [DataMember]
        public string IP
        {
            get
            {
                return IPField;
            }
            set
            {
                if ((object.ReferenceEquals(IPField, value) != true))
                {
                    IPField = value;
                    RaisePropertyChanged("IP");
                }
            }
        }

        [DataMember]
        public string Port
        {
            get
            {
                return PortField;
            }
            set
            {
                if ((object.ReferenceEquals(PortField, value) != true))
                {
                    PortField = value;
                    RaisePropertyChanged("Port");
                }
            }
        }

        [DataMember]
        public string ProductID
        {
            get
            {
                return ProductIDField;
            }
            set
            {
                if ((object.ReferenceEquals(ProductIDField, value) != true))
                {
                    ProductIDField = value;
                    RaisePropertyChanged("ProductID");
                }
            }
        }

        [DataMember]
        public string ReceiptCopies
        {
            get
            {
                return ReceiptCopiesField;
            }
            set
            {
                if ((object.ReferenceEquals(ReceiptCopiesField, value) != true))
                {
                    ReceiptCopiesField = value;
                    RaisePropertyChanged("ReceiptCopies");
                }
            }
        }

        [DataMember]
        public string ReceiptFooter
        {
            get
            {
                return ReceiptFooterField;
            }
            set
            {
                if ((object.ReferenceEquals(ReceiptFooterField, value) != true))
                {
                    ReceiptFooterField = value;
                    RaisePropertyChanged("ReceiptFooter");
                }
            }
        }

        [DataMember]
        public string ReceiptPrinter
        {
            get
            {
                return ReceiptPrinterField;
            }
            set
            {
                if ((object.ReferenceEquals(ReceiptPrinterField, value) != true))
                {
                    ReceiptPrinterField = value;
                    RaisePropertyChanged("ReceiptPrinter");
                }
            }
        }

        [DataMember]
        public string VendorID
        {
            get
            {
                return VendorIDField;
            }
            set
            {
                if ((object.ReferenceEquals(VendorIDField, value) != true))
                {
                    VendorIDField = value;
                    RaisePropertyChanged("VendorID");
                }
            }
        }

        [DataMember]
        public string Version
        {
            get
            {
                return VersionField;
            }
            set
            {
                if ((object.ReferenceEquals(VersionField, value) != true))
                {
                    VersionField = value;
                    RaisePropertyChanged("Version");
                }
            }
        }
    }

    [DataContract(Name = "Employees.DetailRequest", Namespace = "http://schemas.datacontract.org/2004/07/BarcodeScannerWCF")]
    [DebuggerStepThrough]
    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [Serializable]
    public class EmployeesDetailRequest : AuthRequest
    {
        [OptionalField]
        private string CashDrawerNameField;

        [OptionalField]
        private string ClubDrawerIDField;

        [OptionalField]
        private string IPAddressField;

        [OptionalField]
        private bool IsBatchField;

        [OptionalField]
        private long PortField;

        [OptionalField]
        private string ProductIDField;

        [OptionalField]
        private string VendorIDField;

        [DataMember]
        public string CashDrawerName
        {
            get
            {
                return CashDrawerNameField;
            }
            set
            {
                if ((object.ReferenceEquals(CashDrawerNameField, value) != true))
                {
                    CashDrawerNameField = value;
                    RaisePropertyChanged("CashDrawerName");
                }
            }
        }

        [DataMember]
        public string ClubDrawerID
        {
            get
            {
                return ClubDrawerIDField;
            }
            set
            {
                if ((object.ReferenceEquals(ClubDrawerIDField, value) != true))
                {
                    ClubDrawerIDField = value;
                    RaisePropertyChanged("ClubDrawerID");
                }
            }
        }

        [DataMember]
        public string IPAddress
        {
            get
            {
                return IPAddressField;
            }
            set
            {
                if ((object.ReferenceEquals(IPAddressField, value) != true))
                {
                    IPAddressField = value;
                    RaisePropertyChanged("IPAddress");
                }
            }
        }

        [DataMember]
        public bool IsBatch
        {
            get
            {
                return IsBatchField;
            }
            set
            {
                if ((IsBatchField.Equals(value) != true))
                {
                    IsBatchField = value;
                    RaisePropertyChanged("IsBatch");
                }
            }
        }

        [DataMember]
        public long Port
        {
            get
            {
                return PortField;
            }
            set
            {
                if ((PortField.Equals(value) != true))
                {
                    PortField = value;
                    RaisePropertyChanged("Port");
                }
            }
        }

        [DataMember]
        public string ProductID
        {
            get
            {
                return ProductIDField;
            }
            set
            {
                if ((object.ReferenceEquals(ProductIDField, value) != true))
                {
                    ProductIDField = value;
                    RaisePropertyChanged("ProductID");
                }
            }
        }

        [DataMember]
        public string VendorID
        {
            get
            {
                return VendorIDField;
            }
            set
            {
                if ((object.ReferenceEquals(VendorIDField, value) != true))
                {
                    VendorIDField = value;
                    RaisePropertyChanged("VendorID");
                }
            }
        }
    }

    [DataContract(Name = "Customer.DetailRequest", Namespace = "http://schemas.datacontract.org/2004/07/BarcodeScannerWCF")]
    [DebuggerStepThrough]
    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [Serializable]
    public class CustomerDetailRequest : AuthRequest
    {
        [OptionalField]
        private System.Nullable<bool> isCorporateLevelReciprocityField;

        [DataMember]
        public Nullable<bool> isCorporateLevelReciprocity
        {
            get
            {
                return isCorporateLevelReciprocityField;
            }
            set
            {
                if ((isCorporateLevelReciprocityField.Equals(value) != true))
                {
                    isCorporateLevelReciprocityField = value;
                    RaisePropertyChanged("isCorporateLevelReciprocity");
                }
            }
        }
    }

    [DataContract(Name = "Customer.DetailResponse", Namespace = "http://schemas.datacontract.org/2004/07/BarcodeScannerWCF")]
    [DebuggerStepThrough]
    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [Serializable]
    public class CustomerDetailResponse : Response
    {
        [OptionalField]
        private CustomerDetail[] CustomersField;

        [DataMember]
        public CustomerDetail[] Customers
        {
            get
            {
                return CustomersField;
            }
            set
            {
                if ((object.ReferenceEquals(CustomersField, value) != true))
                {
                    CustomersField = value;
                    RaisePropertyChanged("Customers");
                }
            }
        }
    }

    [DataContract(Name = "Customer.BarcodeValidationResponse", Namespace = "http://schemas.datacontract.org/2004/07/BarcodeScannerWCF")]
    [DebuggerStepThrough]
    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [KnownType(typeof(SharedLibrary.BackEndService.CustomerFmdValidationResponse))]
    [KnownType(typeof(SharedLibrary.BackEndService.ItemsResponse))]
    [Serializable]
    public class CustomerBarcodeValidationResponse : Response
    {
        [OptionalField]
        private SharedLibrary.BackEndService.CustomerBarcodeResult ResultField;

        [DataMember]
        public CustomerBarcodeResult Result
        {
            get
            {
                return ResultField;
            }
            set
            {
                if ((object.ReferenceEquals(ResultField, value) != true))
                {
                    ResultField = value;
                    RaisePropertyChanged("Result");
                }
            }
        }
    }

    [DataContract(Name = "Customer.FmdValidationResponse", Namespace = "http://schemas.datacontract.org/2004/07/BarcodeScannerWCF")]
    [DebuggerStepThrough]
    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [Serializable]
    public class CustomerFmdValidationResponse : SharedLibrary.BackEndService.CustomerBarcodeValidationResponse
    {
    }

    [DataContract(Name = "Items.Response", Namespace = "http://schemas.datacontract.org/2004/07/BarcodeScannerWCF")]
    [DebuggerStepThrough]
    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [Serializable]
    public class ItemsResponse : SharedLibrary.BackEndService.CustomerBarcodeValidationResponse
    {
        [OptionalField]
        private SharedLibrary.BackEndService.ItemsDetail[] ItemsField;

        [DataMember]
        public SharedLibrary.BackEndService.ItemsDetail[] Items
        {
            get
            {
                return ItemsField;
            }
            set
            {
                if ((object.ReferenceEquals(ItemsField, value) != true))
                {
                    ItemsField = value;
                    RaisePropertyChanged("Items");
                }
            }
        }
    }

    [DataContract(Name = "Customer.AttendanceFileUploadResponse", Namespace = "http://schemas.datacontract.org/2004/07/BarcodeScannerWCF")]
    [DebuggerStepThrough]
    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [Serializable]
    public class CustomerAttendanceFileUploadResponse : Response
    {
        [OptionalField]
        private bool IsFileUploadedField;

        [DataMember]
        public bool IsFileUploaded
        {
            get
            {
                return IsFileUploadedField;
            }
            set
            {
                if ((IsFileUploadedField.Equals(value) != true))
                {
                    IsFileUploadedField = value;
                    RaisePropertyChanged("IsFileUploaded");
                }
            }
        }
    }

    [DataContract(Name = "UtilitySetting.Response", Namespace = "http://schemas.datacontract.org/2004/07/BarcodeScannerWCF")]
    [DebuggerStepThrough]
    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [Serializable]
    public class UtilitySettingResponse : Response
    {
        [OptionalField]
        private long ClubCashDrawerIDField;

        [OptionalField]
        private bool MultipleCreditCardReaderField;

        [DataMember]
        public long ClubCashDrawerID
        {
            get
            {
                return ClubCashDrawerIDField;
            }
            set
            {
                if ((ClubCashDrawerIDField.Equals(value) != true))
                {
                    ClubCashDrawerIDField = value;
                    RaisePropertyChanged("ClubCashDrawerID");
                }
            }
        }

        [DataMember]
        public bool MultipleCreditCardReader
        {
            get
            {
                return MultipleCreditCardReaderField;
            }
            set
            {
                if ((MultipleCreditCardReaderField.Equals(value) != true))
                {
                    MultipleCreditCardReaderField = value;
                    RaisePropertyChanged("MultipleCreditCardReader");
                }
            }
        }
    }

    [DataContract(Name = "Employees.Response", Namespace = "http://schemas.datacontract.org/2004/07/BarcodeScannerWCF")]
    [DebuggerStepThrough]
    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [Serializable]
    public class EmployeesResponse : Response
    {
        [OptionalField]
        private EmployeesDetail[] EmployeesField;

        [DataMember]
        public EmployeesDetail[] Employees
        {
            get
            {
                return EmployeesField;
            }
            set
            {
                if ((object.ReferenceEquals(EmployeesField, value) != true))
                {
                    EmployeesField = value;
                    RaisePropertyChanged("Employees");
                }
            }
        }
    }

    [DataContract(Name = "ClubDetail", Namespace="http://schemas.datacontract.org/2004/07/BarcodeScannerWCF.Auth")]
    [DebuggerStepThrough]
    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [Serializable]
    public class ClubDetail : System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged
    {
        [NonSerialized]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;

        [OptionalField]
        private string ClubNameField;

        [OptionalField]
        private string ClubNumberField;

        [OptionalField]
        private string FacilityAuthCodeField;

        [OptionalField]
        private string FacilityIDField;

        [OptionalField]
        private string InstanceField;

        [OptionalField]
        private string KeyField;

        [OptionalField]
        private long UserIDField;

        [Browsable(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData
        {
            get
            {
                return this.extensionDataField;
            }
            set
            {
                this.extensionDataField = value;
            }
        }

        [DataMember]
        public string ClubName
        {
            get
            {
                return this.ClubNameField;
            }
            set
            {
                if ((object.ReferenceEquals(this.ClubNameField, value) != true))
                {
                    this.ClubNameField = value;
                    this.RaisePropertyChanged("ClubName");
                }
            }
        }

        [DataMember]
        public string ClubNumber
        {
            get
            {
                return this.ClubNumberField;
            }
            set
            {
                if ((object.ReferenceEquals(this.ClubNumberField, value) != true))
                {
                    this.ClubNumberField = value;
                    this.RaisePropertyChanged("ClubNumber");
                }
            }
        }

        [DataMember]
        public string FacilityAuthCode
        {
            get
            {
                return this.FacilityAuthCodeField;
            }
            set
            {
                if ((object.ReferenceEquals(this.FacilityAuthCodeField, value) != true))
                {
                    this.FacilityAuthCodeField = value;
                    this.RaisePropertyChanged("FacilityAuthCode");
                }
            }
        }

        [DataMember]
        public string FacilityID
        {
            get
            {
                return this.FacilityIDField;
            }
            set
            {
                if ((object.ReferenceEquals(this.FacilityIDField, value) != true))
                {
                    this.FacilityIDField = value;
                    this.RaisePropertyChanged("FacilityID");
                }
            }
        }

        [DataMember]
        public string Instance
        {
            get
            {
                return this.InstanceField;
            }
            set
            {
                if ((object.ReferenceEquals(this.InstanceField, value) != true))
                {
                    this.InstanceField = value;
                    this.RaisePropertyChanged("Instance");
                }
            }
        }

        [DataMember]
        public string Key
        {
            get
            {
                return this.KeyField;
            }
            set
            {
                if ((object.ReferenceEquals(this.KeyField, value) != true))
                {
                    this.KeyField = value;
                    this.RaisePropertyChanged("Key");
                }
            }
        }

        [DataMember]
        public long UserID
        {
            get
            {
                return this.UserIDField;
            }
            set
            {
                if ((this.UserIDField.Equals(value) != true))
                {
                    this.UserIDField = value;
                    this.RaisePropertyChanged("UserID");
                }
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null))
            {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }

    [DataContract(Name = "Customer.Detail", Namespace = "http://schemas.datacontract.org/2004/07/BarcodeScannerWCF")]
    [DebuggerStepThrough]
    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [Serializable]
    public class CustomerDetail : System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged
    {
        [NonSerialized]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;

        [OptionalField]
        private string BarcodeField;

        [OptionalField]
        private string ClubNumberField;

        [OptionalField]
        private long CustomerIDField;

        [OptionalField]
        private string FirstNameField;

        [OptionalField]
        private string FmdField;

        [OptionalField]
        private int IsAllowAccessField;

        [OptionalField]
        private bool IsTransferableField;

        [OptionalField]
        private string LastNameField;

        [OptionalField]
        private string MIField;

        [OptionalField]
        private System.Nullable<System.DateTime> MembershipPlanContractEndDateField;

        [OptionalField]
        private long StatusIDField;

        [OptionalField]
        private string StatusNameField;

        [Browsable(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData
        {
            get
            {
                return this.extensionDataField;
            }
            set
            {
                this.extensionDataField = value;
            }
        }

        [DataMember]
        public string Barcode
        {
            get
            {
                return this.BarcodeField;
            }
            set
            {
                if ((object.ReferenceEquals(this.BarcodeField, value) != true))
                {
                    this.BarcodeField = value;
                    this.RaisePropertyChanged("Barcode");
                }
            }
        }

        [DataMember]
        public string ClubNumber
        {
            get
            {
                return this.ClubNumberField;
            }
            set
            {
                if ((object.ReferenceEquals(this.ClubNumberField, value) != true))
                {
                    this.ClubNumberField = value;
                    this.RaisePropertyChanged("ClubNumber");
                }
            }
        }

        [DataMember]
        public long CustomerID
        {
            get
            {
                return this.CustomerIDField;
            }
            set
            {
                if ((this.CustomerIDField.Equals(value) != true))
                {
                    this.CustomerIDField = value;
                    this.RaisePropertyChanged("CustomerID");
                }
            }
        }

        [DataMember]
        public string FirstName
        {
            get
            {
                return this.FirstNameField;
            }
            set
            {
                if ((object.ReferenceEquals(this.FirstNameField, value) != true))
                {
                    this.FirstNameField = value;
                    this.RaisePropertyChanged("FirstName");
                }
            }
        }

        [DataMember]
        public string Fmd
        {
            get
            {
                return this.FmdField;
            }
            set
            {
                if ((object.ReferenceEquals(this.FmdField, value) != true))
                {
                    this.FmdField = value;
                    this.RaisePropertyChanged("Fmd");
                }
            }
        }

        [DataMember]
        public int IsAllowAccess
        {
            get
            {
                return this.IsAllowAccessField;
            }
            set
            {
                if ((this.IsAllowAccessField.Equals(value) != true))
                {
                    this.IsAllowAccessField = value;
                    this.RaisePropertyChanged("IsAllowAccess");
                }
            }
        }

        [DataMember]
        public bool IsTransferable
        {
            get
            {
                return this.IsTransferableField;
            }
            set
            {
                if ((this.IsTransferableField.Equals(value) != true))
                {
                    this.IsTransferableField = value;
                    this.RaisePropertyChanged("IsTransferable");
                }
            }
        }

        [DataMember]
        public string LastName
        {
            get
            {
                return this.LastNameField;
            }
            set
            {
                if ((object.ReferenceEquals(this.LastNameField, value) != true))
                {
                    this.LastNameField = value;
                    this.RaisePropertyChanged("LastName");
                }
            }
        }

        [DataMember]
        public string MI
        {
            get
            {
                return this.MIField;
            }
            set
            {
                if ((object.ReferenceEquals(this.MIField, value) != true))
                {
                    this.MIField = value;
                    this.RaisePropertyChanged("MI");
                }
            }
        }

        [DataMember]
        public System.Nullable<System.DateTime> MembershipPlanContractEndDate
        {
            get
            {
                return this.MembershipPlanContractEndDateField;
            }
            set
            {
                if ((this.MembershipPlanContractEndDateField.Equals(value) != true))
                {
                    this.MembershipPlanContractEndDateField = value;
                    this.RaisePropertyChanged("MembershipPlanContractEndDate");
                }
            }
        }

        [DataMember]
        public long StatusID
        {
            get
            {
                return this.StatusIDField;
            }
            set
            {
                if ((this.StatusIDField.Equals(value) != true))
                {
                    this.StatusIDField = value;
                    this.RaisePropertyChanged("StatusID");
                }
            }
        }

        [DataMember]
        public string StatusName
        {
            get
            {
                return this.StatusNameField;
            }
            set
            {
                if ((object.ReferenceEquals(this.StatusNameField, value) != true))
                {
                    this.StatusNameField = value;
                    this.RaisePropertyChanged("StatusName");
                }
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null))
            {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
