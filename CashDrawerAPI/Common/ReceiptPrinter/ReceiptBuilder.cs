/*
 * Renders a receipt from a local RDLC report and sends it to the printer named in the registry.
 * The public Print builds the receipt from the request data, or from a fixed sample when testing.
 * It then applies the register name and footer from the registry, binds three data sources, checks
 * validity and calls the private Print once per copy. The private Print renders the report to a
 * PDF file and to per-page EMF streams, checks through WMI that the printer is online, and draws
 * each page scaled to the printer width. The public Print sets _printerName and receipt, and the
 * other members read them, so it must run first.
 */
using Microsoft.Reporting.WebForms;
using SharedLibrary;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Web;

namespace CashDrawerAPI.Common.ReceiptPrinter
{
    /// <summary>
    /// This class is responsable for Build receipt.
    /// It search the printer that has set and apply the commands to print in that Printer.
    /// </summary>
    class ReceiptBuilder
    {
        #region fields
        private string _printerName = null;
        /// <summary>
        /// Holds the last receipt built by Print. It starts null, so the Warning property throws
        /// until Print has run.
        /// </summary>
        Receipt receipt = null;
        #endregion

        #region constructors
        public ReceiptBuilder()
        {

        }
        #endregion

        /// <summary>
        /// Returns true only after every copy has been sent. Every failure surfaces as an exception
        /// rather than as false: no data, no printer, an invalid receipt or an offline printer.
        /// When isTest is set, receiptData is ignored.
        /// </summary>
        public bool Print(string receiptData, int numberOfCopies = 1, bool isTest = false)
        {
            if (string.IsNullOrWhiteSpace(receiptData) == false || isTest == true)
            {
                _printerName = RegistryHelper.ReadRegKey(RegistryHelper.RegKey.ReceiptPrinter);

                if (String.IsNullOrEmpty(_printerName))
                    throw new Exception("Error: No printer set.");

                // A relative default path is used when no report path is configured.
                string reportPath = !string.IsNullOrWhiteSpace(Setting.ReportPath) ? Setting.ReportPath : "./Common/ReceiptPrinter/Receipt.rdlc"; //default path

                ReportViewer reportViewer = new ReportViewer();
                reportViewer.ProcessingMode = ProcessingMode.Local;
                reportViewer.LocalReport.ReportPath = reportPath;
                reportViewer.LocalReport.DataSources.Clear();

                if (isTest)
                {
                    // A test always prints one copy of a fixed sample receipt, whatever
                    // numberOfCopies says.
                    numberOfCopies = 1;
                    receipt = new Receipt("{'ClubName':'BusinessName','ClubAddress':'BusinessAddress','ClubPhone':'ClubPhone','ReceiptNumber':'12345','Register':'RegisterName','Date':'1/1/2000','Time':'12:00 AM','CustomerName':'John Doe','SalesPerson':'EmployeeName','SaleType':'Sale','SaleItemList':[['1','test item','$0.00']],'PaymentItemList':[['VISA 1234', '$0.00']],'Subtotal':'$0.00','Tax':'$0.00','Total':'$0.00','Change':'$0.00','RemainingBalance':'$0.00'}");
                }
                else
                {
                    // Clamps copies to the range 1..2. For example, 5 becomes 2, and 0 or -3
                    // becomes 1.
                    if (numberOfCopies > 2)
                        numberOfCopies = 2;
                    else if (numberOfCopies < 1)
                        numberOfCopies = 1;

                    receipt = new Receipt(receiptData);
                }

                // Registry values override the request's Register and Footer only when they are
                // non-blank. An empty key leaves the request's values in place.
                var registerName = RegistryHelper.ReadRegKey(RegistryHelper.RegKey.CashDrawerName);
                if (string.IsNullOrWhiteSpace(registerName) == false)
                    receipt.Register = registerName;

                var footer = RegistryHelper.ReadRegKey(RegistryHelper.RegKey.ReceiptFooter);
                if (string.IsNullOrWhiteSpace(footer) == false)
                    receipt.Footer = footer;

                // These names must match the datasets declared in the RDLC report. The single
                // receipt is wrapped in a list because a report data source takes a collection.
                reportViewer.LocalReport.DataSources.Add(new ReportDataSource { Name = "ReceiptDataSet", Value = new List<Receipt> { receipt } });
                reportViewer.LocalReport.DataSources.Add(new ReportDataSource { Name = "SaleItemDataSet", Value = receipt.SaleItemList });
                reportViewer.LocalReport.DataSources.Add(new ReportDataSource { Name = "PaymentItemDataSet", Value = receipt.PaymentItemList });

                //checks that all required parameters are valid.
                if (receipt.IsValid == false)
                    throw new Exception("Receipt Data is Invalid with exception: " + receipt.Error);

                //Print received receipt as many times as the user has asked
                for (int i = 0; i < numberOfCopies; i++)
                {
                    // Each copy goes through the private Print again, so rendering, the PDF file
                    // write and the printer checks repeat for every copy.
                    Print(reportViewer.LocalReport);
                }
            }
            else
            {
                throw new Exception("Error: No data in request.");
            }

            return true;
        }

        /// <summary>
        /// Page size and margins come from the report's defaults rather than from the printer's own
        /// settings.
        /// </summary>
        private void Print(LocalReport report)
        {
            ReportPageSettings reportPageSettings = report.GetDefaultPageSettings();

            PageSettings pageSettings = new PageSettings();
            pageSettings.PrinterSettings.PrinterName = _printerName;
            pageSettings.PaperSize = reportPageSettings.PaperSize;
            pageSettings.Landscape = reportPageSettings.IsLandscape;
            pageSettings.Margins = reportPageSettings.Margins;

            // PaperSize and Margins are in hundredths of an inch, so dividing by 100 gives inches:
            // a width of 300 becomes 3in. InvariantCulture keeps the decimal separator a period
            // even when the thread culture has been switched, as ReceiptData.Validate can do, to
            // one that writes a comma.
            string deviceInfo =
                string.Format(CultureInfo.InvariantCulture, @"<DeviceInfo>
                <OutputFormat>EMF</OutputFormat>
                <PageWidth>{0}in</PageWidth>
                <PageHeight>{1}in</PageHeight>
                <MarginTop>{2}in</MarginTop>
                <MarginLeft>{3}in</MarginLeft>
                <MarginRight>{4}in</MarginRight>
                <MarginBottom>{5}in</MarginBottom>
            </DeviceInfo>", pageSettings.PaperSize.Width / 100.0, pageSettings.PaperSize.Height / 100.0, pageSettings.Margins.Top / 100.0, pageSettings.Margins.Left / 100.0, pageSettings.Margins.Right / 100.0, pageSettings.Margins.Bottom / 100.0);

            List<Stream> streams = new List<Stream>();
            // Index of the next page to draw. The PrintPage handler reads and advances it across
            // its calls.
            int currentPageIndex = 0;
            Warning[] warnings;

            // Reuses the same device settings with the output format changed to PDF. The PDF is
            // written to a fixed file name, so each call overwrites the previous file.
            string deviceInfoPdf = deviceInfo.Replace("EMF", "PDF");
            byte[] bytes = report.Render("pdf", deviceInfoPdf, PageCountMode.Actual, out string pdfMimeType, out string pdfEncoding, out string extension, out string[] streamIds, out warnings);
            string imageFile = $@"{Setting.ExeShortcutPath}\\image.{extension}";
            File.WriteAllBytes(imageFile, bytes);

            // Rendering as Image with EMF output calls this factory for each page, so streams ends
            // up holding the page metafiles in order.
            report.Render("Image", deviceInfo,
               (name, fileNameExtension, encoding, mimeType, willSeek) =>
               {
                   MemoryStream stream = new MemoryStream();
                   streams.Add(stream);
                   return stream;
               },
               out warnings);

            // Writing leaves each stream positioned at its end. Rewinding lets Metafile read each
            // page from the start.
            foreach (Stream stream in streams)
                stream.Position = 0;

            if (streams == null || streams.Count == 0)
                throw new Exception("Error: no stream to print.");

            PrintDocument printDocument = new PrintDocument();
            printDocument.DefaultPageSettings = pageSettings;
            printDocument.PrinterSettings.PrinterName = _printerName;

            // IsValid is false when no installed printer has that name. IsPrinterOnline also
            // rejects a printer that is marked as working offline.
            if (printDocument.PrinterSettings.IsValid == false || IsPrinterOnline() == false)
                throw new Exception($"The Printer: {_printerName}, appears to be offline.");

            // Output for the PDF printer goes to a timestamped file in the web application's pdf
            // folder. MapPath is reached through HttpContext.Current, so this branch needs a
            // current HTTP request.
            if (_printerName == "Microsoft Print to PDF") //specific setting for PDF printer.
            {
                printDocument.PrinterSettings.PrintToFile = true;
                printDocument.PrinterSettings.PrintFileName = HttpContext.Current.Server.MapPath("~") + $"/pdf/{DateTime.Now.ToString("yyyyMMdd_HHmmss_fff")}.pdf"; 
            }

            printDocument.PrintPage += new PrintPageEventHandler(
                delegate (object sender, PrintPageEventArgs e)
                {
                    RectangleF printableArea = e.PageSettings.PrintableArea.IsEmpty ? e.PageBounds : e.PageSettings.PrintableArea; // Mono's printing leaves PrintableArea empty
                    // Uses MarginBounds when the origin is at the margins. Otherwise it uses the
                    // printable area, swapping width and height in landscape.
                    int pwidth = (int)Math.Floor(printDocument.OriginAtMargins ? (float)e.MarginBounds.Width : (e.PageSettings.Landscape ? printableArea.Height : printableArea.Width)); //figures out the pagewidth
                    int pHeight = (int)Math.Floor(printDocument.OriginAtMargins ? (float)e.MarginBounds.Height : (e.PageSettings.Landscape ? printableArea.Width : printableArea.Height));//figures out the page height
                    Metafile pageImage = new
                       Metafile(streams[currentPageIndex]);

                    // Fixes the drawing width for the PDF printer at 300 page units, which is
                    // three inches in the default hundredths-of-an-inch unit.
                    if (_printerName == "Microsoft Print to PDF") //specific setting for PDF printer.
                        pwidth = 300;

                    float imageCanvasWidth = pageImage.Width * 100 / pwidth;
                    // Draws the page at the printable width and keeps its aspect ratio. For
                    // example, an image 600 wide and 900 high on a width of 300 gives a scale of 2
                    // and a drawn height of 450.
                    float scaleFactor = pageImage.Width / (float)pwidth;
                    float imageHeight = pageImage.Height / scaleFactor;

                    e.Graphics.DrawImage(pageImage, 0, 0, pwidth, imageHeight);
                    pageImage.Dispose();
                    currentPageIndex++;
                    // Each PrintPage call consumes one stream, and printing continues while
                    // streams remain.
                    e.HasMorePages = (currentPageIndex < streams.Count);

                });

            // Closes the page streams once the print job ends.
            printDocument.EndPrint += new PrintEventHandler(
                delegate (Object Sender, PrintEventArgs e)
                {
                    if (streams != null)
                    {
                        foreach (Stream stream in streams)
                        {
                            stream.Close();
                        }

                        streams = null;
                    }
                });

            // PrintDocument.Print raises PrintPage for each page and then EndPrint before it
            // returns.
            printDocument.Print();
        }
        /// <summary>
        /// Asks WMI's Win32_Printer for printers matching the configured name. Returns true only if
        /// one matches and its WorkOffline value is not True. With several matches the last one
        /// decides, and with none the result is false.
        /// </summary>
        private bool IsPrinterOnline()
        {
            bool isOnline = false;

            string strPrinterName = _printerName;
            //Format the Printer Name
            if (strPrinterName.Contains(@"\"))
            {
                // WQL string literals treat backslash as an escape character, so network printer
                // names need each backslash doubled, and each single quote escaped, to match
                // literally.
                strPrinterName = strPrinterName.Replace(@"\", @"\\");
            }
            strPrinterName = strPrinterName.Replace("'", @"\'");

            //Query WMI for Printer Information
            string strQuery = string.Format("SELECT * from Win32_Printer WHERE Name LIKE '{0}'", strPrinterName);

            using (var searcher = new ManagementObjectSearcher(strQuery))
            using (ManagementObjectCollection printers = searcher.Get())
            {
                foreach (ManagementObject printer in printers)
                {
                    isOnline = printer["WorkOffline"].ToString().Equals("True") == false;
                }
            }
            return isOnline;
        }

        #region properties
        /// <summary>
        /// Returns the warning recorded by the most recently built receipt.
        /// </summary>
        public string Warning
        {
            get { return receipt.Warning; }
        }
        #endregion
    }
}
