/*
 * The back end's data contracts that the requests and responses in BackEndDataService.cs derive
 * from or carry. CustomerBarcodeResult holds one validation outcome; an item lookup (ItemsDetail)
 * and a local check (Customer) carry the same data, Customer with the scan's time, place and
 * fingerprints besides.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace SharedLibrary.BackEndService
{
    [DataContract(Name = "AuthRequest", Namespace = "http://schemas.datacontract.org/2004/07/BarcodeScannerWCF")]
    [DebuggerStepThrough]
    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [Serializable]
    public class AuthRequest : IExtensibleDataObject, INotifyPropertyChanged
    {
        [NonSerialized]
        private ExtensionDataObject extensionDataField;

        [OptionalField]
        private string ClubNumberField;

        [OptionalField]
        private string SecretKeyField;

        [Browsable(false)]
        public ExtensionDataObject ExtensionData
        {
            get
            {
                return extensionDataField;
            }
            set
            {
                extensionDataField = value;
            }
        }

        [DataMember]
        public string ClubNumber
        {
            get
            {
                return ClubNumberField;
            }
            set
            {
                if ((object.ReferenceEquals(ClubNumberField, value) != true))
                {
                    ClubNumberField = value;
                    RaisePropertyChanged("ClubNumber");
                }
            }
        }

        [DataMember]
        public string SecretKey
        {
            get
            {
                return SecretKeyField;
            }
            set
            {
                if ((object.ReferenceEquals(SecretKeyField, value) != true))
                {
                    SecretKeyField = value;
                    RaisePropertyChanged("SecretKey");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler propertyChanged = PropertyChanged;
            if ((propertyChanged != null))
            {
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }


    [DataContract(Name = "Response", Namespace = "http://schemas.datacontract.org/2004/07/BarcodeScannerWCF")]
    [DebuggerStepThrough]
    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [Serializable]
    public class Response : IExtensibleDataObject, INotifyPropertyChanged
    {
        [NonSerialized]
        private ExtensionDataObject extensionDataField;

        [OptionalField]
        private string ErrorField;

        [Browsable(false)]
        public ExtensionDataObject ExtensionData
        {
            get
            {
                return extensionDataField;
            }
            set
            {
                extensionDataField = value;
            }
        }

        [DataMember]
        public string Error
        {
            get
            {
                return ErrorField;
            }
            set
            {
                if ((object.ReferenceEquals(ErrorField, value) != true))
                {
                    ErrorField = value;
                    RaisePropertyChanged("Error");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler propertyChanged = PropertyChanged;
            if ((propertyChanged != null))
            {
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }


    [DataContract(Name = "Customer.BarcodeResult", Namespace = "http://schemas.datacontract.org/2004/07/BarcodeScannerWCF")]
    [DebuggerStepThrough]
    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [Serializable]
    public class CustomerBarcodeResult : IExtensibleDataObject, INotifyPropertyChanged
    {
        [NonSerialized]
        private ExtensionDataObject extensionDataField;

        [OptionalField]
        private string BarcodeField;

        [OptionalField]
        private string CustomerNameField;

        [OptionalField]
        private string ReasonField;

        [OptionalField]
        private string ResultField;

        [Browsable(false)]
        public ExtensionDataObject ExtensionData
        {
            get
            {
                return extensionDataField;
            }
            set
            {
                extensionDataField = value;
            }
        }

        [DataMember]
        public string Barcode
        {
            get
            {
                return BarcodeField;
            }
            set
            {
                if ((object.ReferenceEquals(BarcodeField, value) != true))
                {
                    BarcodeField = value;
                    RaisePropertyChanged("Barcode");
                }
            }
        }

        [DataMember]
        public string CustomerName
        {
            get
            {
                return CustomerNameField;
            }
            set
            {
                if ((object.ReferenceEquals(CustomerNameField, value) != true))
                {
                    CustomerNameField = value;
                    RaisePropertyChanged("CustomerName");
                }
            }
        }

        [DataMember]
        public string Reason
        {
            get
            {
                return ReasonField;
            }
            set
            {
                if ((object.ReferenceEquals(ReasonField, value) != true))
                {
                    ReasonField = value;
                    RaisePropertyChanged("Reason");
                }
            }
        }

        [DataMember]
        public string Result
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

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler propertyChanged = PropertyChanged;
            if ((propertyChanged != null))
            {
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }


    [DataContract(Name = "Items.Detail", Namespace = "http://schemas.datacontract.org/2004/07/BarcodeScannerWCF")]
    [DebuggerStepThrough]
    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [Serializable]
    public class ItemsDetail : CustomerBarcodeResult
    {    }


    [DataContract(Name = "Customer", Namespace = "http://schemas.datacontract.org/2004/07/BarcodeScannerWCF")]
    [DebuggerStepThrough]
    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [Serializable]
    public class Customer : CustomerBarcodeResult
    {
        [OptionalField]
        private DateTime DateTimeField;

        [OptionalField]
        private string LocationField;

        [OptionalField]
        private string RegistrationFmdField;

        [OptionalField]
        private string VerificationFmdField;

        [DataMember]
        public DateTime DateTime
        {
            get
            {
                return DateTimeField;
            }
            set
            {
                if ((DateTimeField.Equals(value) != true))
                {
                    DateTimeField = value;
                    RaisePropertyChanged("DateTime");
                }
            }
        }

        [DataMember]
        public string Location
        {
            get
            {
                return LocationField;
            }
            set
            {
                if ((object.ReferenceEquals(LocationField, value) != true))
                {
                    LocationField = value;
                    RaisePropertyChanged("Location");
                }
            }
        }

        [DataMember]
        public string RegistrationFmd
        {
            get
            {
                return RegistrationFmdField;
            }
            set
            {
                if ((object.ReferenceEquals(RegistrationFmdField, value) != true))
                {
                    RegistrationFmdField = value;
                    RaisePropertyChanged("RegistrationFmd");
                }
            }
        }

        [DataMember]
        public string VerificationFmd
        {
            get
            {
                return VerificationFmdField;
            }
            set
            {
                if ((object.ReferenceEquals(VerificationFmdField, value) != true))
                {
                    VerificationFmdField = value;
                    RaisePropertyChanged("VerificationFmd");
                }
            }
        }
    }


    [DataContract(Name = "Employees.Detail", Namespace = "http://schemas.datacontract.org/2004/07/BarcodeScannerWCF")]
    [DebuggerStepThrough]
    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [Serializable]
    public class EmployeesDetail : IExtensibleDataObject, INotifyPropertyChanged
    {
        [NonSerialized]
        private ExtensionDataObject extensionDataField;

        [OptionalField]
        private long EmployeeIDField;

        [OptionalField]
        private long PermissionIDField;

        [OptionalField]
        private string UserFirstNameField;

        [OptionalField]
        private string UserLastNameField;

        [Browsable(false)]
        public ExtensionDataObject ExtensionData
        {
            get
            {
                return extensionDataField;
            }
            set
            {
                extensionDataField = value;
            }
        }

        [DataMember]
        public long EmployeeID
        {
            get
            {
                return EmployeeIDField;
            }
            set
            {
                if ((EmployeeIDField.Equals(value) != true))
                {
                    EmployeeIDField = value;
                    RaisePropertyChanged("EmployeeID");
                }
            }
        }

        [DataMember]
        public long PermissionID
        {
            get
            {
                return PermissionIDField;
            }
            set
            {
                if ((PermissionIDField.Equals(value) != true))
                {
                    PermissionIDField = value;
                    RaisePropertyChanged("PermissionID");
                }
            }
        }

        [DataMember]
        public string UserFirstName
        {
            get
            {
                return UserFirstNameField;
            }
            set
            {
                if ((object.ReferenceEquals(UserFirstNameField, value) != true))
                {
                    UserFirstNameField = value;
                    RaisePropertyChanged("UserFirstName");
                }
            }
        }

        [DataMember]
        public string UserLastName
        {
            get
            {
                return UserLastNameField;
            }
            set
            {
                if ((object.ReferenceEquals(UserLastNameField, value) != true))
                {
                    UserLastNameField = value;
                    RaisePropertyChanged("UserLastName");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler propertyChanged = PropertyChanged;
            if ((propertyChanged != null))
            {
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }


    [DataContract(Name = "Customer.BarcodeValidationRequest", Namespace = "http://schemas.datacontract.org/2004/07/BarcodeScannerWCF")]
    [DebuggerStepThrough]
    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [Serializable]
    public class CustomerBarcodeValidationRequest : AuthRequest
    {
        [OptionalField]
        private string BarcodeField;

        [DataMember]
        public string Barcode
        {
            get
            {
                return BarcodeField;
            }
            set
            {
                if ((object.ReferenceEquals(BarcodeField, value) != true))
                {
                    BarcodeField = value;
                    RaisePropertyChanged("Barcode");
                }
            }
        }
    }


    [DataContract(Name = "Customer.FmdValidationRequest", Namespace = "http://schemas.datacontract.org/2004/07/BarcodeScannerWCF")]
    [DebuggerStepThrough]
    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [Serializable]
    public class CustomerFmdValidationRequest : AuthRequest
    {
        [OptionalField]
        private string RegistrationFmdField;

        [OptionalField]
        private string VerificationFmdField;

        [DataMember]
        public string RegistrationFmd
        {
            get
            {
                return RegistrationFmdField;
            }
            set
            {
                if ((object.ReferenceEquals(RegistrationFmdField, value) != true))
                {
                    RegistrationFmdField = value;
                    RaisePropertyChanged("RegistrationFmd");
                }
            }
        }

        [DataMember]
        public string VerificationFmd
        {
            get
            {
                return VerificationFmdField;
            }
            set
            {
                if ((object.ReferenceEquals(VerificationFmdField, value) != true))
                {
                    VerificationFmdField = value;
                    RaisePropertyChanged("VerificationFmd");
                }
            }
        }
    }


    [DataContract(Name = "Customer.AttendanceFileUploadRequest", Namespace = "http://schemas.datacontract.org/2004/07/BarcodeScannerWCF")]
    [DebuggerStepThrough]
    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [Serializable]
    public class CustomerAttendanceFileUploadRequest : AuthRequest
    {
        [OptionalField]
        private byte[] BytesField;

        [OptionalField]
        private string FileNameField;

        [DataMember]
        public byte[] Bytes
        {
            get
            {
                return BytesField;
            }
            set
            {
                if ((object.ReferenceEquals(BytesField, value) != true))
                {
                    BytesField = value;
                    RaisePropertyChanged("Bytes");
                }
            }
        }

        [DataMember]
        public string FileName
        {
            get
            {
                return FileNameField;
            }
            set
            {
                if ((object.ReferenceEquals(FileNameField, value) != true))
                {
                    FileNameField = value;
                    RaisePropertyChanged("FileName");
                }
            }
        }
    }


    [DataContract(Name = "Items.Request", Namespace = "http://schemas.datacontract.org/2004/07/BarcodeScannerWCF")]
    [DebuggerStepThrough]
    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [Serializable]
    public class ItemsRequest : AuthRequest
    {
        [OptionalField]
        private int ClubCashDrawerIDField;

        [OptionalField]
        private string UPCCodeField;

        [DataMember]
        public int ClubCashDrawerID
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
        public string UPCCode
        {
            get
            {
                return UPCCodeField;
            }
            set
            {
                if ((object.ReferenceEquals(UPCCodeField, value) != true))
                {
                    UPCCodeField = value;
                    RaisePropertyChanged("UPCCode");
                }
            }
        }
    }
}
