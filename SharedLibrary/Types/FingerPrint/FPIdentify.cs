/*
 * Identifies a finger against a set of enrolled templates with the DigitalPersona SDK.
 * Constructing an FPIdentify starts an asynchronous capture on the given reader. OnCaptured then
 * extracts a template and searches the stored ones at growing threshold scores. It reports through
 * the reader's response and through the callback, which receives the searched templates, the match
 * indexes and the new template.
 */
using DPUruNet;
using System;
using System.Collections.Generic;

namespace SharedLibrary.Types.FingerPrint
{
    public class FPIdentify
    {
        public FPReader sender
        {
            get; set;
        }
        Dictionary<int, Fmd> fmds { get; }
        private int MinErrorRate = 10000;
        private int DefaultErrorRate = 1000000;
        private int numMatches;
        private Action<Dictionary<int, Fmd>, int[][], Fmd> callback;

        private const int DPFJ_PROBABILITY_ONE = 0x7FFFFFFF;

        /// <summary>
        /// Capture starts inside the constructor. If the reader won't open or capture won't start,
        /// isCapturing is reset and success is set to false.
        /// </summary>
        public FPIdentify(FPReader Sender, Dictionary<int, Fmd> Fmds, Action<Dictionary<int, Fmd>, int[][], Fmd> Callback, int NumberOfMatches = 10)
        {
            Sender.isCapturing = true;
            sender = Sender;
            fmds = Fmds;
            callback = Callback;
            numMatches = NumberOfMatches;

            if (!sender.OpenReader() || !sender.StartCaptureAsync(this.OnCaptured))
            {
                sender.isCapturing = false;
                sender.response.success = false;
            }
        }
        /// <summary>
        /// Converts a rate N into the score DPFJ_PROBABILITY_ONE / N using integer division, so
        /// 1000000 gives 2147 and 100000 gives 21474. Zero or negative input falls back to
        /// DefaultErrorRate.
        /// </summary>
        private int GetThresholdScore(int threshold)
        {
            return threshold > 0 ? DPFJ_PROBABILITY_ONE / threshold : GetThresholdScore(DefaultErrorRate >= 1 ? DefaultErrorRate : 1000000);
        }

        public void OnCaptured(DPUruNet.CaptureResult captureResult)
        {
            using (Tracer tracer = new DPUruNet.Tracer("FPIdentify::OnCaptured"))
            {
                try
                {
                    // Check capture quality.
                    if (!sender.CheckCaptureResult(captureResult)) return;

                    DataResult<Fmd> result = FeatureExtraction.CreateFmdFromFid(captureResult.Data, Constants.Formats.Fmd.DP_VERIFICATION);
                    if (result.ResultCode != Constants.ResultCode.DP_SUCCESS)
                    {
                        sender.response.success = false;
                        sender.response.error = result.ResultCode.ToString();
                        return;
                    }

                    // The search and the callback share this copy, so the indexes Identify returns
                    // line up with the Values order the callback sees.
                    Dictionary<int, Fmd> _fmds = new Dictionary<int, Fmd>(fmds);
                    int errorRate = DefaultErrorRate;
                    IdentifyResult identifyResult = null;
                    // Starting at 1000000 and dividing by 10 while above MinErrorRate, this tries
                    // 1000000 and then 100000 (scores 2147 and 21474) and stops at the first
                    // DP_SUCCESS. It always runs at least once, since the start value exceeds
                    // MinErrorRate.
                    while ((identifyResult == null || identifyResult.ResultCode != Constants.ResultCode.DP_SUCCESS) && errorRate > MinErrorRate)
                    {
                        identifyResult = DPUruNet.Comparison.Identify(result.Data, 1, _fmds.Values, GetThresholdScore(errorRate), numMatches);
                        errorRate /= 10;
                    }
                    if (identifyResult.ResultCode != Constants.ResultCode.DP_SUCCESS)
                    {
                        sender.response.success = false;
                        sender.response.error = identifyResult.ResultCode.ToString();
                        return;
                    }

                    sender.response.success = true;
                    callback(_fmds, identifyResult.Indexes, result.Data);
                }
                catch (System.Exception ex)
                {
                    // Any exception is reported through the response instead of escaping the
                    // capture callback.
                    sender.response.success = false;
                    sender.response.error = "Error: " + ex.Message;
                }
            }
        }
    }
}
