/*
 * Serves the desk's device actions over HTTP. Every action but SignaturePad goes through Run,
 * which checks the caller's e against the permission file and turns any exception into an error on
 * the response. Settings are read from registry keys, and fingerprint enrolling and the signature
 * pad are driven by writing registry keys.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Web.Http;
using CashDrawerAPI.Common.ReceiptPrinter;
using DPUruNet;
using SharedLibrary;
using SharedLibrary.Types;
using SharedLibrary.Types.FingerPrint;
using SharedLibrary.USBDevices;

namespace CashDrawerAPI.Controllers
{
    /// <summary>
    /// The desk's devices over HTTP (api/CashDrawer/{action}, POST, JSON). A request with an e
    /// is served only when e names an employee in the permission file that CashDrawerService keeps.
    /// </summary>
    public class CashDrawerController : ApiController
    {
        /// <summary>
        /// True only when e is non-empty, the permission file exists, and some line's text before
        /// its first comma equals e exactly, case-sensitive. The file is read anew on each call, so
        /// edits apply from the next request.
        /// </summary>
        private static bool IsEmployee(string e)
        {
            return !string.IsNullOrEmpty(e) && File.Exists(Setting.CashDrawerPermissionFilePath)
                && File.ReadLines(Setting.CashDrawerPermissionFilePath).Any(line => line.Split(',')[0] == e);
        }

        private static T Run<T>(Request request, T response, Action<T> action) where T : Response
        {
            // auth is set before anything else so a caller can tell a refused request from a
            // failed one; a null request counts as unauthorized.
            response.auth = IsEmployee(request?.e);
            if (!response.auth)
            {
                // A refused request returns without running the action, so success keeps its
                // default value.
                response.error = "Not authorized.";
                return response;
            }
            try
            {
                action(response);
            }
            catch (Exception ex)
            {
                // Any exception from the action, such as a device or registry error, becomes
                // success = false with its message; nothing is thrown to Web API.
                response.success = false;
                response.error = ex.Message;
            }
            return response;
        }

        public Response PrintTest(Request request)
        {
            // A test print: no receipt JSON, one copy, and the third argument set to true.
            return Run(request, new Response(), r => r.success = new ReceiptBuilder().Print(null, 1, true));
        }

        public Response PrintReceipt(PrintReceiptRequest request)
        {
            return Run(request, new Response(), r =>
            {
                int copies;
                // A missing or non-numeric ReceiptCopies value leaves copies at 0, which is passed
                // to Print as is.
                int.TryParse(RegistryHelper.ReadRegKey(RegistryHelper.RegKey.ReceiptCopies), out copies);
                var builder = new ReceiptBuilder();
                r.success = builder.Print(request.json, copies);
                r.warning = builder.Warning;
            });
        }

        public Response Connect(Request request)
        {
            return Run(request, new Response(), r =>
            {
                string printer = RegistryHelper.ReadRegKey(RegistryHelper.RegKey.ReceiptPrinter);
                string reader = RegistryHelper.ReadRegKey(RegistryHelper.RegKey.FingerPrintReader);
                // The printer counts as present when its key is non-empty and not "0"; the cash
                // drawer, fingerprint and signature pad count only when their keys are exactly
                // "1", and the fingerprint also needs a reader name by the same non-empty, not-"0"
                // rule.
                r.isReceiptPrinter = !string.IsNullOrEmpty(printer) && printer != "0";
                r.isCashDrawer = RegistryHelper.ReadRegKey(RegistryHelper.RegKey.CashDrawer) == "1";
                r.isFingerPrint = RegistryHelper.ReadRegKey(RegistryHelper.RegKey.FingerPrint) == "1" && !string.IsNullOrEmpty(reader) && reader != "0";
                r.isSignaturePad = RegistryHelper.ReadRegKey(RegistryHelper.RegKey.SignaturePad) == "1";
                r.FingerPrintReader = reader;
                r.clubCashDrawerID = CommonFunctions.DecryptQueryString(RegistryHelper.ReadRegKey(RegistryHelper.RegKey.ClubCashDrawerID));
                r.success = true;
            });
        }

        public Response OpenCashDrawer(Request request)
        {
            return Run(request, new Response(), r =>
            {
                r.success = USBSingleton.Instance.CashDrawer.OpenCashDrawer();
                if (!r.success)
                    r.error = "Cash drawer not found.";
            });
        }

        /// <summary>
        /// Enrolling: the scanner is told to free the reader (FingerPrintEnrollingDT), then one finger
        /// is captured and its template answered. Enrolled: the scanner is told to reload the templates.
        /// </summary>
        public FingerPrintResponse FingerPrint(FingerPrintRequest request)
        {
            return Run(request, new FingerPrintResponse(), r =>
            {
                // isEnrolled is checked first, so a request with both flags set only asks for a
                // reload. With neither flag the action returns and success keeps its default.
                if (request.isEnrolled)
                {
                    RegistryHelper.WriteRegKey(RegistryHelper.RegKey.FingerPrintEnrollingDT, "update");
                    r.success = true;
                    return;
                }
                if (!request.isEnrolling)
                    return;

                // The current time is written before the reader is opened.
                RegistryHelper.WriteRegKey(RegistryHelper.RegKey.FingerPrintEnrollingDT, DateTime.Now.ToString());
                using (var reader = new FPReader())
                using (var captured = new ManualResetEventSlim())
                {
                    // Runs when the capture finishes. On a good capture the template goes on
                    // reader.response; the event is set even when the check fails, so the wait
                    // below ends then rather than at the timeout.
                    Reader.CaptureCallback onCaptured = result =>
                    {
                        if (reader.CheckCaptureResult(result))
                        {
                            DataResult<Fmd> fmd = FeatureExtraction.CreateFmdFromFid(result.Data, Constants.Formats.Fmd.DP_PRE_REGISTRATION);
                            reader.response.success = fmd.ResultCode == Constants.ResultCode.DP_SUCCESS;
                            reader.response.fmd = fmd.Data;
                            reader.response.error = reader.response.success ? null : fmd.ResultCode.ToString();
                        }
                        captured.Set();
                    };
                    if (reader.OpenReader() && reader.StartCaptureAsync(onCaptured))
                    {
                        reader.isCapturing = true;
                        // Waits at most 30 seconds; on timeout the error is set while success and
                        // fmd keep whatever reader.response held.
                        if (!captured.Wait(TimeSpan.FromSeconds(30)))
                            reader.response.error = "No finger was captured.";
                    }
                    // Copied out inside the using blocks, before reader and the event are
                    // disposed. If opening or starting the capture fails, whatever reader.response
                    // already holds is answered.
                    r.success = reader.response.success;
                    r.fmd = reader.response.fmd;
                    r.error = reader.response.error;
                }
            });
        }

        /// <summary>Hands the action to the scanner's pad (SignaturePadControl) and answers the signature so far.</summary>
        public SignaturePadResponse SignaturePad(SignaturePadRequest request)
        {
            // Not routed through Run: auth is set true and no e is checked. Any non-empty action
            // is written before the reads, so the response carries the pad flag and signature data
            // as they stand right after it.
            var response = new SignaturePadResponse { auth = true };
            try
            {
                if (!string.IsNullOrEmpty(request?.action))
                    RegistryHelper.WriteRegKey(RegistryHelper.RegKey.SignaturePadControl, request.action);
                response.isSignaturePad = RegistryHelper.ReadRegKey(RegistryHelper.RegKey.SignaturePad) == "1";
                response.signature = RegistryHelper.ReadRegKey(RegistryHelper.RegKey.SignaturePadSigningData);
                response.success = true;
            }
            catch (Exception ex)
            {
                response.error = ex.Message;
            }
            return response;
        }
    }
}
