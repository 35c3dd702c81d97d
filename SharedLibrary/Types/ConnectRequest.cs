/*
 * Request payloads for the desk services; their fields start as empty strings rather than null.
 * SignaturePadRequest does not derive from Request, so it has no e field.
 */
namespace SharedLibrary.Types
{
    public class Request
    {
        public Request() { }
        public string e = string.Empty;
    }
    public class PrintReceiptRequest : Request
    {
        public PrintReceiptRequest() { }
        public string json = string.Empty;
    }
    public class FingerPrintRequest : Request
    {
        public FingerPrintRequest() { }
        public bool isEnrolling { get; set; }
        public bool isEnrolled { get; set; }
    }
    public class SignaturePadRequest
    {
        public SignaturePadRequest() { }
        public string action = string.Empty;
    }
}
