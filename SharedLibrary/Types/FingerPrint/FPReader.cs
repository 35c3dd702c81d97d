/*
 * One DigitalPersona reader: the readers attached (Readers, keyed by name), the one that the
 * FingerPrintReader value selects, and an asynchronous capture on it. Outcomes are reported through
 * response; isCapturing is true while a capture is under way.
 */
using DPUruNet;
using System;
using System.Collections.Generic;

namespace SharedLibrary.Types.FingerPrint
{
    public class FPReader : IDisposable
    {
        /// <summary>
        /// Filled in the constructor by description name; readers that share a name keep only the
        /// last one found.
        /// </summary>
        public Dictionary<string, Reader> Readers { get; } = new Dictionary<string, Reader>();
        public string selectedReader { get; }
        /// <summary>
        /// Shared by every step: each failure overwrites error, and nothing in this class sets
        /// success to true.
        /// </summary>
        public FingerPrintResponse response { get; } = new FingerPrintResponse();
        /// <summary>
        /// Nothing in this class sets it; callers do, and CheckCaptureResult and
        /// CancelCaptureAndCloseReader clear it.
        /// </summary>
        public bool isCapturing { get; set; }
        public Dictionary<int, Fmd> fmds { get; set; }

        private Reader reader;
        private Reader.CaptureCallback onCaptured;

        public FPReader()
        {
            try
            {
                foreach (Reader r in ReaderCollection.GetReaders())
                    Readers[r.Description.Name] = r;

                selectedReader = RegistryHelper.ReadRegKey(RegistryHelper.RegKey.FingerPrintReader);
                // An empty or unmatched name leaves reader null, which OpenReader then reports.
                if (string.IsNullOrEmpty(selectedReader) || !Readers.TryGetValue(selectedReader, out reader))
                    response.error = "Fingerprint reader not found.";
            }
            catch (Exception ex)
            {
                response.error = "Error: " + ex.Message;
            }
        }

        /// <summary>
        /// Must return true before StartCaptureAsync, which uses reader without checking it.
        /// </summary>
        public bool OpenReader()
        {
            if (reader == null)
            {
                response.error = "Fingerprint reader not found.";
                return false;
            }

            // Cooperative priority lets other programs open the same reader.
            Constants.ResultCode result = reader.Open(Constants.CapturePriority.DP_PRIORITY_COOPERATIVE);
            if (result != Constants.ResultCode.DP_SUCCESS)
            {
                response.error = result.ToString();
                return false;
            }
            return true;
        }

        public bool StartCaptureAsync(Reader.CaptureCallback OnCaptured)
        {
            // Stored so that CancelCaptureAndCloseReader can still unsubscribe it when it is given
            // null.
            onCaptured = OnCaptured;
            // Subscribed before the capture starts, so an early result isn't missed; it stays
            // subscribed even when CaptureAsync fails.
            reader.On_Captured += onCaptured;
            // Captures at the first resolution the reader lists, or at 0 when it lists none.
            Constants.ResultCode result = reader.CaptureAsync(Constants.Formats.Fid.ANSI, Constants.CaptureProcessing.DP_IMG_PROC_DEFAULT,
                reader.Capabilities.Resolutions.Length > 0 ? reader.Capabilities.Resolutions[0] : 0);
            if (result != Constants.ResultCode.DP_SUCCESS)
            {
                response.error = result.ToString();
                return false;
            }
            return true;
        }

        /// <summary>
        /// A capture has ended: true when it holds a good sample; otherwise the reason is in
        /// response.
        /// </summary>
        public bool CheckCaptureResult(CaptureResult captureResult)
        {
            isCapturing = false;
            // Data and result code are checked before quality, so a failed capture reports its
            // result code, and only a successful capture is judged by quality.
            if (captureResult.Data == null || captureResult.ResultCode != Constants.ResultCode.DP_SUCCESS)
            {
                response.success = false;
                response.error = captureResult.ResultCode.ToString();
                return false;
            }
            if (captureResult.Quality != Constants.CaptureQuality.DP_QUALITY_GOOD)
            {
                response.success = false;
                response.error = captureResult.Quality.ToString();
                return false;
            }
            return true;
        }

        public void StartIdentification(Dictionary<int, Fmd> Fmds, Action<Dictionary<int, Fmd>, int[][], Fmd> Callback)
        {
            // A null Fmds reuses the templates from the previous call.
            if (Fmds != null)
                fmds = Fmds;
            new FPIdentify(this, fmds, Callback);
        }

        public void CancelCaptureAndCloseReader(Reader.CaptureCallback OnCaptured)
        {
            if (reader != null)
            {
                // Removes the callback passed in, or, when that is null, the one StartCaptureAsync
                // stored.
                reader.On_Captured -= OnCaptured ?? onCaptured;
                reader.CancelCapture();
                reader.Dispose();
            }
            isCapturing = false;
        }

        public void Dispose()
        {
            CancelCaptureAndCloseReader(null);
        }
    }
}
