/*
 * Builds a report's bottom-margin footer from up to four gray controls: a horizontal rule, a
 * timestamp label, a fixed notice and a page counter. AddCustomFooter is the only entry point. It
 * either creates a new BottomMarginBand or reuses the report's existing one, then fills it by
 * calling the private factory methods, each of which returns a fresh, unattached control. The
 * layout rests on PageWidth, which sets the width of the rule and the notice and the horizontal
 * position of the page counter.
 */
namespace MeldaRo.ReportEngine.CustomControls;

using DevExpress.XtraPrinting;
using DevExpress.XtraReports.UI;
using System.Drawing;

public class CustomFooter
{
    /// <summary>
    /// Drives the footer geometry: the rule and the notice are 800 wide, and the page counter
    /// starts at 800 - 100 = 700.
    /// </summary>
    private const int PageWidth = 800;
    private const int PageHeight = 700;
    private const float Margin = 20;

    /// <summary>
    /// With preview set, the notice label is left out; without it, all four controls are added with
    /// the rule first. When a bottom margin band already exists, it gets the same three controls as
    /// the preview case.
    /// </summary>
    public void AddCustomFooter(XtraReport report, bool preview)
    {
        if (report.Bands[BandKind.BottomMargin] == null)
        {
            var xrBottomMarginBand = new BottomMarginBand();
            xrBottomMarginBand.Name = "Footer";
            report.Bands.Add(xrBottomMarginBand);


            if (preview)
            {
                xrBottomMarginBand.Controls.Add(CreateFooterTime(report));
                xrBottomMarginBand.Controls.Add(CreateXRPageInfo(report));
                xrBottomMarginBand.Controls.Add(CreateFooterXRLine(report));
            }
            else
            {
                xrBottomMarginBand.Controls.Add(CreateFooterXRLine(report));
                xrBottomMarginBand.Controls.Add(CreateFooterTime(report));
                xrBottomMarginBand.Controls.Add(CreateFooterMessage(report));
                xrBottomMarginBand.Controls.Add(CreateXRPageInfo(report));
            }
        }
        else
        {
            // SingleOrDefault throws if more than one BottomMarginBand is found among the report's
            // controls.
            var footer = report.AllControls<BottomMarginBand>().SingleOrDefault();
            footer.Name = "Footer";
            report.Bands.Add(footer);
            footer.Controls.Add(CreateFooterTime(report));
            footer.Controls.Add(CreateXRPageInfo(report));
            footer.Controls.Add(CreateFooterXRLine(report));
        }
    }

    private DevExpress.XtraReports.UI.XRLine CreateFooterXRLine(XtraReport report)
    {
        DevExpress.XtraReports.UI.XRLine line = new DevExpress.XtraReports.UI.XRLine();
        line.ForeColor = Color.Gray;
        line.LineWidth = 0.5f;
        line.LineStyle = DevExpress.Drawing.DXDashStyle.Solid;
        line.SizeF = new SizeF(PageWidth, 0.5f);
        line.LocationF = new PointF(5, 2);
        line.LineDirection = DevExpress.XtraReports.UI.LineDirection.Horizontal;
        return line;
    }

    private DevExpress.XtraReports.UI.XRLabel CreateFooterTime(XtraReport report)
    {
        DevExpress.XtraReports.UI.XRLabel lab = new DevExpress.XtraReports.UI.XRLabel();

        // The time is captured once, when the footer is built, so every page shows that moment
        // rather than its own print time. The format uses a 12-hour clock with an AM/PM designator
        // and spaces between hour and minute.
        lab.Text = DateTime.Now.ToString("MMM dd yyyy hh mm tt");
        lab.ForeColor = Color.Gray;
        lab.Width = 150;
        lab.Font = new DevExpress.Drawing.DXFont("Italic", 8, DevExpress.Drawing.DXFontStyle.Italic);
        lab.TextAlignment = TextAlignment.MiddleLeft;
        lab.AutoWidth = true;
        return lab;
    }

    private DevExpress.XtraReports.UI.XRLabel CreateFooterMessage(XtraReport report)
    {
        DevExpress.XtraReports.UI.XRLabel lab = new DevExpress.XtraReports.UI.XRLabel();
        lab.Text = "Highly Confidential - Sole Property of BrireTor - Not for Distribution";
        lab.ForeColor = Color.Gray;
        lab.TextAlignment = TextAlignment.MiddleCenter;
        lab.Font = new DevExpress.Drawing.DXFont("Bold", 8, DevExpress.Drawing.DXFontStyle.Italic);
        lab.WidthF = PageWidth;
        return lab;
    }

    private XRControl CreateXRPageInfo(XtraReport report)
    {
        DevExpress.XtraReports.UI.XRPageInfo pageinfo = new DevExpress.XtraReports.UI.XRPageInfo { PageInfo = DevExpress.XtraPrinting.PageInfo.NumberOfTotal };
        pageinfo.TextFormatString = "Page {0} of {1}";
        // At x = 700 the counter sits near the right end of the 800-wide rule, just below it at y
        // = 7, since the rule is at y = 2.
        pageinfo.LocationF = new PointF(PageWidth - 100, 7);
        pageinfo.ForeColor = Color.Gray;
        pageinfo.Font = new DevExpress.Drawing.DXFont("Italic", 8, DevExpress.Drawing.DXFontStyle.Italic);
        return pageinfo;
    }
}
