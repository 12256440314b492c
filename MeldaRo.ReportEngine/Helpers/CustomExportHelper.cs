/*
 * Packs one report into an in-memory zip archive with Ionic.Zip, either by first rendering an
 * XtraReport to PDF or by taking bytes produced elsewhere. Both overloads write the archive to a
 * memory stream and return its bytes. A password is set only when one is given, and any error is
 * written to the console and rethrown.
 */
using DevExpress.Spreadsheet;
using DevExpress.XtraPrinting;
using DevExpress.XtraReports.UI;
using Ionic.Zip;
using System;
using System.IO;
using System.Linq;


namespace MeldaRo.ReportEngine.Helpers
{
    public class CustomExportHelper
    {
        public Byte[] ZipReport(XtraReport report, string report_name, String password)
        {
            try
            {
                using (MemoryStream memStream = new MemoryStream())
                {
                    report.ExportToPdf(memStream, null);
                    // Rewinds after the PDF export so the zip entry's content is read from the
                    // start of the document, not from the end the export left.
                    memStream.Position = 0;

                    using (MemoryStream zipMemoryStream = new MemoryStream())
                    {
                        using (Ionic.Zip.ZipFile zip = new Ionic.Zip.ZipFile())
                        {

                            // The password is set before AddEntry so the entry added next is
                            // encrypted with it; null or empty leaves the archive unprotected.
                            if (!String.IsNullOrEmpty(password))
                                zip.Password = password;
                            zip.AddEntry(report_name, memStream);
                            // Saving happens inside the using block, while memStream is still
                            // open, because the entry's data comes from that stream.
                            zip.Save(zipMemoryStream);
                        }
                        memStream.Dispose();
                        return zipMemoryStream.ToArray();
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("An error occurred: " + ex.Message);
                // Rethrowing keeps the original stack trace; the console line only records the
                // message.
                throw;
            }
        }
        public Byte[] ZipReport(Byte[] bytes, string report_name, String password)
        {
            try
            {
                using (MemoryStream zipMemoryStream = new MemoryStream())
                {
                    using (Ionic.Zip.ZipFile zip = new Ionic.Zip.ZipFile())
                    {

                        if (!String.IsNullOrEmpty(password))
                            zip.Password = password;
                        zip.AddEntry(report_name, bytes);
                        zip.Save(zipMemoryStream);
                    }
                    return zipMemoryStream.ToArray();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("An error occurred: " + ex.Message);
                throw;
            }
        }
    }
}
