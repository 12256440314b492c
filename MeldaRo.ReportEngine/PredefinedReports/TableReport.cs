using DevExpress.XtraReports.UI;

namespace MeldaRo.ReportEngine.PredefinedReports
{
    /// <summary>
    /// The wizard's table report: a top margin band for the header, and a detail band.
    /// </summary>
    public class TableReport : XtraReport
    {
        public TableReport()
        {
            Bands.Add(new TopMarginBand { Name = "TopMargin" });
            Bands.Add(new DetailBand { Name = "Detail" });
        }
    }

    /// <summary>
    /// The wizard's instant report: a blank report with a detail band.
    /// </summary>
    public class InstantReport : XtraReport
    {
        public InstantReport()
        {
            Bands.Add(new DetailBand { Name = "Detail" });
        }
    }
}
