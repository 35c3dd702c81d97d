/*
 * Result payloads for the desk services. Response carries the shared success, auth, error, warning
 * and device-presence fields. The subclasses add a fingerprint template with its matches, or a
 * signature string. FPIdentify sets success and error on its reader's response.
 */
using DPUruNet;
using System.Collections.Generic;

namespace SharedLibrary.Types
{
    public class Response
    {
        public Response() { }
        public bool auth { get; set; }
        public bool success { get; set; }
        public bool isReceiptPrinter { get; set; }
        public bool isCashDrawer { get; set; }
        public bool isFingerPrint { get; set; }
        public bool isSignaturePad { get; set; }
        public string FingerPrintReader { get; set; }
        public string clubCashDrawerID { get; set; }
        public string error { get; set; }
        public string warning { get; set; }
    }
    public class FingerPrintResponse : Response
    {
        public FingerPrintResponse() { }
        public Fmd fmd { get; set; }
        public List<Fmd> matches { get; set; }
        public bool reset { get; set; }
    }
    public class SignaturePadResponse : Response
    {
        public SignaturePadResponse() { }
        public string signature { get; set; }
    }
}
