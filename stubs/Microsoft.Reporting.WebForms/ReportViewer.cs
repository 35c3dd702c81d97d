/*
 * Stand-in for the ReportViewer renderer (Microsoft.Reporting.WebForms). A local report reads its
 * .rdlc for the page size and margins (a render's device info PageWidth and PageHeight, where
 * given, take the page size's place) and renders its data sources as plain text lines: "PDF" into
 * a one-page PDF document, "Image" into one EMF page per call of the stream callback. The
 * EMF pages carry the page's size only (the text is in the PDF): the code prints them as pages.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing.Printing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace Microsoft.Reporting.WebForms
{
    public enum ProcessingMode { Local, Remote }
    public enum PageCountMode { Actual, Estimate }

    public delegate Stream CreateStreamCallback(string name, string extension, Encoding encoding, string mimeType, bool willSeek);

    public class Warning
    {
        public string Message { get; set; }
    }

    public class ReportDataSource
    {
        public string Name { get; set; }
        public object Value { get; set; }
    }

    public class ReportDataSourceCollection : Collection<ReportDataSource> { }

    public class ReportPageSettings
    {
        public PaperSize PaperSize { get; internal set; }
        public Margins Margins { get; internal set; }
        public bool IsLandscape { get; internal set; }
    }

    public class ReportViewer
    {
        public ProcessingMode ProcessingMode { get; set; }
        public LocalReport LocalReport { get; } = new LocalReport();
    }

    public class LocalReport
    {
        public string ReportPath { get; set; }
        public ReportDataSourceCollection DataSources { get; } = new ReportDataSourceCollection();

        private XElement Definition()
        {
            string path = Path.IsPathRooted(ReportPath) ? ReportPath : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ReportPath);
            return XElement.Load(path);
        }

        /// <summary>The report's Page element values in hundredths of an inch.</summary>
        private static int Inches(XElement page, string name, int fallback)
        {
            string value = page?.Elements().FirstOrDefault(e => e.Name.LocalName == name)?.Value;
            // Only sizes in inches are read here: "8.5in" gives 850, but "21cm", "210mm" or a
            // value with trailing spaces falls back to the default, where ReportViewer also
            // accepts other RDL units.
            return value != null && value.EndsWith("in") ? (int)Math.Round(double.Parse(value.Substring(0, value.Length - 2), CultureInfo.InvariantCulture) * 100) : fallback;
        }

        public ReportPageSettings GetDefaultPageSettings()
        {
            XElement page = Definition().Descendants().FirstOrDefault(e => e.Name.LocalName == "Page");
            int width = Inches(page, "PageWidth", 300), height = Inches(page, "PageHeight", 1100);
            return new ReportPageSettings
            {
                PaperSize = new PaperSize("Report", width, height),
                Margins = new Margins(Inches(page, "LeftMargin", 0), Inches(page, "RightMargin", 0), Inches(page, "TopMargin", 0), Inches(page, "BottomMargin", 0)),
                IsLandscape = width > height
            };
        }

        /// <summary>Each data source's rows as "Name: value" lines, in the order they were added.</summary>
        private List<string> Lines()
        {
            var lines = new List<string>();
            foreach (ReportDataSource source in DataSources)
                foreach (object row in source.Value as IEnumerable ?? new object[0])
                    lines.AddRange(row.GetType().GetProperties()
                        .Where(p => p.PropertyType == typeof(string) && p.GetIndexParameters().Length == 0)
                        .Select(p => new { p.Name, Value = (string)p.GetValue(row) })
                        .Where(p => !string.IsNullOrEmpty(p.Value))
                        .Select(p => p.Name + ": " + p.Value));
            return lines;
        }

        public byte[] Render(string format, string deviceInfo, PageCountMode pageCountMode, out string mimeType, out string encoding, out string fileNameExtension, out string[] streams, out Warning[] warnings)
        {
            if (!string.Equals(format, "pdf", StringComparison.OrdinalIgnoreCase))
                throw new NotSupportedException("Render format " + format);
            mimeType = "application/pdf";
            encoding = null;
            fileNameExtension = "pdf";
            streams = new string[0];
            warnings = new Warning[0];
            ReportPageSettings page = GetDefaultPageSettings();
            XElement device = XElement.Parse(deviceInfo);
            return Pdf(Lines(), Inches(device, "PageWidth", page.PaperSize.Width) * 72 / 100, Inches(device, "PageHeight", page.PaperSize.Height) * 72 / 100);
        }

        public void Render(string format, string deviceInfo, CreateStreamCallback createStream, out Warning[] warnings)
        {
            warnings = new Warning[0];
            ReportPageSettings page = GetDefaultPageSettings();
            XElement device = XElement.Parse(deviceInfo);
            // The format argument is not read: each call writes one EMF page named Page1 whatever
            // the report's length, where ReportViewer calls the callback once for each rendered
            // page.
            Stream stream = createStream("Page1", "emf", null, "image/emf", false);
            Emf(stream, Inches(device, "PageWidth", page.PaperSize.Width), Inches(device, "PageHeight", page.PaperSize.Height));
        }

        private static byte[] Pdf(List<string> lines, int width, int height)
        {
            var text = new StringBuilder("BT /F1 8 Tf 10 TL 12 " + (height - 20) + " Td\n");
            foreach (string line in lines)
                text.Append("(" + line.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)") + ") '\n");
            text.Append("ET");

            // All lines go on one PDF page, so lines that run past the bottom are lost instead of
            // flowing onto further pages as in ReportViewer.
            var objects = new[]
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 " + width + " " + height + "] /Contents 4 0 R /Resources << /Font << /F1 5 0 R >> >> >>",
                "<< /Length " + Encoding.ASCII.GetByteCount(text.ToString()) + " >>\nstream\n" + text + "\nendstream",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>"
            };
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (int i = 0; i < objects.Length; i++)
            {
                offsets.Add(Encoding.ASCII.GetByteCount(pdf.ToString()));
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
            }
            int xref = Encoding.ASCII.GetByteCount(pdf.ToString());
            pdf.Append("xref\n0 ").Append(objects.Length + 1).Append("\n0000000000 65535 f \n");
            foreach (int offset in offsets)
                pdf.Append(offset.ToString("D10")).Append(" 00000 n \n");
            pdf.Append("trailer\n<< /Size ").Append(objects.Length + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            return Encoding.ASCII.GetBytes(pdf.ToString());
        }

        /// <summary>An EMF page of the given size (hundredths of an inch, at 96 dpi): header and end.</summary>
        private static void Emf(Stream stream, int width, int height)
        {
            var w = new BinaryWriter(stream);
            int pixelsX = width * 96 / 100, pixelsY = height * 96 / 100;
            foreach (int value in new[] { 1, 88, 0, 0, pixelsX - 1, pixelsY - 1, 0, 0, width * 254 / 10, height * 254 / 10, 0x464D4520, 0x10000, 108, 2 })
                w.Write(value);
            w.Write((short)1);
            w.Write((short)0);
            foreach (int value in new[] { 0, 0, 0, 1024, 768, 320, 240, 14, 20, 0, 16, 20 })
                w.Write(value);
            w.Flush();
        }
    }
}
