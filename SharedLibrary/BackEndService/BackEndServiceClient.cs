/*
 * The back end's service contracts and their WCF clients, with the operations that the parts
 * call: IBarcodeScanner for members, items, attendance and the utility's settings; ICashDrawer for
 * the club's employees and card reader setting. CommonFunctionsWCF builds the clients.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace SharedLibrary.BackEndService
{
    /// <summary>
    /// The namespace and the contract name together form each operation's SOAP action and the
    /// message's XML namespace, so they must match the service's contract exactly or calls are
    /// refused; ConfigurationName is the name that an endpoint in a configuration file would use
    /// for this contract.
    /// </summary>
    [ServiceContract(Namespace = "http://tempuri.org/", ConfigurationName = "BackEndService.IBarcodeScanner")]
    public interface IBarcodeScanner
    {
        /// <summary>
        /// No Action is given, so WCF derives it from the namespace, the contract name and the
        /// method name; renaming a method or an interface changes what goes on the wire.
        /// </summary>
        [OperationContract]
        CustomerDetailResponse GetCustomerDetailsByClubNumber(CustomerDetailRequest request);

        [OperationContract]
        CustomerBarcodeValidationResponse ValidateCustomerByBarcode(CustomerBarcodeValidationRequest request);

        [OperationContract]
        CustomerFmdValidationResponse ValidateCustomerByFmd(CustomerFmdValidationRequest request);

        [OperationContract]
        ItemsResponse GetItemDetailsByUPCCode(ItemsRequest request);

        [OperationContract]
        CustomerAttendanceFileUploadResponse UploadAttendanceFile(CustomerAttendanceFileUploadRequest request);

        [OperationContract]
        UtilitySettingResponse UpdateClub360UtilitySettings(UtilitySettingRequest request);
    }

    /// <summary>
    /// Same namespace as IBarcodeScanner. Since CommonFunctionsWCF points both clients at one
    /// address, the two contracts are told apart only by their actions.
    /// </summary>
    [ServiceContract(Namespace = "http://tempuri.org/", ConfigurationName = "BackEndService.ICashDrawer")]
    public interface ICashDrawer
    {
        [OperationContract]
        EmployeesResponse GetAllUserPermissionRequest(AuthRequest request);

        [OperationContract]
        UtilitySettingResponse GetMultipleCreditCardReader(AuthRequest request);

        [OperationContract]
        UtilitySettingResponse UpdateUserPermissionRequest(EmployeesDetailRequest request);
    }

    /// <summary>
    /// A typed proxy: each method hands the request to Channel, which ClientBase creates and opens
    /// on the first call. Transport errors and service faults reach the caller as exceptions, and
    /// the caller owns the client and must close or abort it.
    /// </summary>
    public class BarcodeScannerClient : ClientBase<IBarcodeScanner>, IBarcodeScanner
    {
        /// <summary>
        /// The caller supplies the binding and address, so no configuration section is read.
        /// </summary>
        public BarcodeScannerClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress) { }

        public CustomerDetailResponse GetCustomerDetailsByClubNumber(CustomerDetailRequest request) { return Channel.GetCustomerDetailsByClubNumber(request); }

        public CustomerBarcodeValidationResponse ValidateCustomerByBarcode(CustomerBarcodeValidationRequest request) { return Channel.ValidateCustomerByBarcode(request); }

        public CustomerFmdValidationResponse ValidateCustomerByFmd(CustomerFmdValidationRequest request) { return Channel.ValidateCustomerByFmd(request); }

        public ItemsResponse GetItemDetailsByUPCCode(ItemsRequest request) { return Channel.GetItemDetailsByUPCCode(request); }

        public CustomerAttendanceFileUploadResponse UploadAttendanceFile(CustomerAttendanceFileUploadRequest request) { return Channel.UploadAttendanceFile(request); }

        public UtilitySettingResponse UpdateClub360UtilitySettings(UtilitySettingRequest request) { return Channel.UpdateClub360UtilitySettings(request); }
    }

    /// <summary>
    /// A separate proxy, and so a separate channel, from BarcodeScannerClient, built the same way.
    /// </summary>
    public class CashDrawerClient : ClientBase<ICashDrawer>, ICashDrawer
    {
        public CashDrawerClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress) { }

        public EmployeesResponse GetAllUserPermissionRequest(AuthRequest request) { return Channel.GetAllUserPermissionRequest(request); }

        public UtilitySettingResponse GetMultipleCreditCardReader(AuthRequest request) { return Channel.GetMultipleCreditCardReader(request); }

        public UtilitySettingResponse UpdateUserPermissionRequest(EmployeesDetailRequest request) { return Channel.UpdateUserPermissionRequest(request); }
    }
}
