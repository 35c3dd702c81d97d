/*
 * Stand-in for the DigitalPersona U.are.U SDK (DPUruNet). No fingerprint reader is present here:
 * GetReaders finds none. Templates (Fmd) round-trip through XML, a template is made from a
 * sample's bytes, and Identify compares templates by the share of bytes in which they differ.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace DPUruNet
{
    public static class Constants
    {
        public const int PROBABILITY_ONE = 0x7FFFFFFF;
        public enum ResultCode { DP_SUCCESS, DP_DEVICE_FAILURE, DP_INVALID_PARAMETER, DP_NO_DATA, DP_TOO_SMALL_AREA, DP_DEVICE_BUSY }
        public enum CaptureQuality { DP_QUALITY_GOOD, DP_QUALITY_TIMED_OUT, DP_QUALITY_CANCELED, DP_QUALITY_NO_FINGER }
        public enum CapturePriority { DP_PRIORITY_COOPERATIVE, DP_PRIORITY_EXCLUSIVE }
        public enum CaptureProcessing { DP_IMG_PROC_DEFAULT }
        public static class Formats
        {
            public enum Fmd { ANSI, ISO, DP_PRE_REGISTRATION, DP_REGISTRATION, DP_VERIFICATION }
            public enum Fid { ANSI, ISO }
        }
    }

    public class Fid
    {
        public Fid(byte[] bytes) { Bytes = bytes; }
        public byte[] Bytes { get; }
    }

    public class Fmd
    {
        public Fmd(byte[] bytes, Constants.Formats.Fmd format) { Bytes = bytes; Format = format; }
        public byte[] Bytes { get; }
        public Constants.Formats.Fmd Format { get; }

        public static string SerializeXml(Fmd fmd)
        {
            return fmd == null ? string.Empty
                : new XElement("Fmd", new XAttribute("Format", fmd.Format), Convert.ToBase64String(fmd.Bytes)).ToString(SaveOptions.DisableFormatting);
        }

        public static Fmd DeserializeXml(string xml)
        {
            XElement e = XElement.Parse(xml);
            return new Fmd(Convert.FromBase64String(e.Value), (Constants.Formats.Fmd)Enum.Parse(typeof(Constants.Formats.Fmd), (string)e.Attribute("Format")));
        }
    }

    public class DataResult<T>
    {
        public Constants.ResultCode ResultCode { get; set; }
        public T Data { get; set; }
    }

    public class CaptureResult
    {
        public Constants.ResultCode ResultCode { get; set; }
        public Constants.CaptureQuality Quality { get; set; }
        public Fid Data { get; set; }
    }

    public class IdentifyResult
    {
        public Constants.ResultCode ResultCode { get; set; }
        public int[][] Indexes { get; set; }
    }

    public static class FeatureExtraction
    {
        public static DataResult<Fmd> CreateFmdFromFid(Fid fid, Constants.Formats.Fmd format)
        {
            if (fid == null || fid.Bytes == null || fid.Bytes.Length == 0)
                return new DataResult<Fmd> { ResultCode = Constants.ResultCode.DP_TOO_SMALL_AREA };
            // The template is the sample's own byte array, with no features taken from the image
            // as the SDK's extraction does, so two captures of one finger match only where their
            // bytes agree.
            return new DataResult<Fmd> { ResultCode = Constants.ResultCode.DP_SUCCESS, Data = new Fmd(fid.Bytes, format) };
        }
    }

    public static class Comparison
    {
        /// <summary>Dissimilarity: 0 for equal templates, PROBABILITY_ONE for wholly different ones.</summary>
        private static int Score(Fmd a, Fmd b)
        {
            int length = Math.Max(a.Bytes.Length, b.Bytes.Length);
            int differing = Enumerable.Range(0, length).Count(i => i >= a.Bytes.Length || i >= b.Bytes.Length || a.Bytes[i] != b.Bytes[i]);
            // With a threshold of PROBABILITY_ONE / 100000 (21474), two 400-byte templates
            // differing in one byte score 2147483647 * 1 / 400 = 5368709 and fail, so for
            // templates up to 100000 bytes only identical ones pass.
            return (int)((long)Constants.PROBABILITY_ONE * differing / Math.Max(length, 1));
        }

        public static IdentifyResult Identify(Fmd fmd, int fingerPosition, IEnumerable<Fmd> fmds, int thresholdScore, int candidateCount)
        {
            if (fmd == null || fmds == null || thresholdScore <= 0 || candidateCount <= 0)
                return new IdentifyResult { ResultCode = Constants.ResultCode.DP_INVALID_PARAMETER, Indexes = new int[0][] };
            var matches = fmds.Select((f, i) => new { i, score = Score(fmd, f) })
                .Where(m => m.score < thresholdScore).OrderBy(m => m.score).Take(candidateCount)
                .Select(m => new[] { m.i, 0 }).ToArray();
            return new IdentifyResult { ResultCode = Constants.ResultCode.DP_SUCCESS, Indexes = matches };
        }
    }

    public class Id
    {
        public string ProductName { get; set; }
    }

    public class ReaderDescription
    {
        public string Name { get; set; }
        public Id Id { get; set; } = new Id();
    }

    public class Capabilities
    {
        public int[] Resolutions { get; set; } = new int[0];
    }

    public class Reader : IDisposable
    {
        public delegate void CaptureCallback(CaptureResult result);
        public event CaptureCallback On_Captured;
        public ReaderDescription Description { get; } = new ReaderDescription();
        public Capabilities Capabilities { get; } = new Capabilities();

        /// <summary>No reader is attached here, so opening one fails.</summary>
        public Constants.ResultCode Open(Constants.CapturePriority priority) { return Constants.ResultCode.DP_DEVICE_FAILURE; }
        public Constants.ResultCode CaptureAsync(Constants.Formats.Fid format, Constants.CaptureProcessing processing, int resolution) { return Constants.ResultCode.DP_DEVICE_FAILURE; }
        public Constants.ResultCode CancelCapture() { return Constants.ResultCode.DP_SUCCESS; }
        public void Dispose() { On_Captured = null; }
    }

    public class ReaderCollection : List<Reader>, IDisposable
    {
        public static ReaderCollection GetReaders() { return new ReaderCollection(); }
        public void Dispose() { }
    }

    public class Tracer : IDisposable
    {
        public Tracer(string name) { }
        public void Dispose() { }
    }
}
