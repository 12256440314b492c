/*
 * Rejects image exports of reports longer than one page by throwing from the viewer's export hook;
 * other formats and single-page documents return without doing anything.
 */
using DevExpress.XtraPrinting;
using DevExpress.XtraReports.Web.WebDocumentViewer;

namespace MeldaRo.ReportEngine.Extensions
{
    public class MyOperationLogger : WebDocumentViewerOperationLogger
    {
        public override void ExportDocument(string documentId, string format, ExportOptions options, PrintingSystemBase printingSystem)
        {
            // The string comparison is exact and case-sensitive, and a one-page document
            // (PageCount 1) still passes.
            if (format == "image" && printingSystem.PageCount > 1)
            {
                throw new System.Exception("Image cannot export more than one page report");
            }
        }
    }
}
