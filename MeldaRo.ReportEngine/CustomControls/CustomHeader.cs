/*
 * Adds a top-margin header made of a placeholder title, a logo image and a gray horizontal rule.
 * AddCustomHeader creates the TopMarginBand itself and does nothing when the report already has
 * one. AddTableCustomHeader instead fills a band the caller supplies. Both add the same three
 * controls, built by the private factories.
 */
using DevExpress.XtraPrinting;
using DevExpress.XtraReports.UI;
using System.Drawing;
using MeldaRo.ReportEngine.PredefinedReports;

namespace MeldaRo.ReportEngine.CustomControls;
public class CustomHeader
{
    private const int PageWidth = 800;
    private const int PageHeight = 700;
    private const float Margin = 20;

    public void AddCustomHeader(XtraReport report)
    {
        if (report.Bands[BandKind.TopMargin] == null)
        {
            TopMarginBand tmBand = new TopMarginBand();
            tmBand.Name = "Header";
            report.Bands.Add(tmBand);
            tmBand.Controls.Add(CreateTitle(report));
            tmBand.Controls.Add(CreateLogo(report));
            tmBand.Controls.Add(CreateHeaderXRLine(report));
        }
    }

    /// <summary>
    /// Adds unconditionally, so calling it twice for the same band stacks duplicate controls.
    /// </summary>
    public void AddTableCustomHeader(TableReport report, TopMarginBand tmBand)
    {
        tmBand.Controls.Add(CreateTitle(report));
        tmBand.Controls.Add(CreateLogo(report));
        tmBand.Controls.Add(CreateHeaderXRLine(report));
    }

    private DevExpress.XtraReports.UI.XRLabel CreateTitle(XtraReport report)
    {
        DevExpress.XtraReports.UI.XRLabel lab = new DevExpress.XtraReports.UI.XRLabel();
        lab.Text = "REPORT TITLE";
        lab.ForeColor = Color.Black;
        lab.Width = 300;
        // At y = 30 the title falls within the logo's vertical span and starts well right of the
        // logo's right edge at 5 + 120 = 125.
        lab.LocationF = new PointF(250, 30);
        lab.AutoWidth = true;
        lab.Font = new DevExpress.Drawing.DXFont("Header", 13, DevExpress.Drawing.DXFontStyle.Bold);
        lab.TextAlignment = TextAlignment.MiddleCenter;
        return lab;
    }

    private XRPictureBox CreateLogo(XtraReport report)
    {
        DevExpress.XtraReports.UI.XRPictureBox picture = new DevExpress.XtraReports.UI.XRPictureBox();
        // This is a relative path, resolved against the process's working directory, so the image
        // has to be deployed there.
        picture.ImageSource = DevExpress.XtraPrinting.Drawing.ImageSource.FromFile("Assets\\Images\\logo.png");
        picture.LocationF = new PointF(5, 10);
        picture.SizeF = new SizeF(120, 70);
        picture.Sizing = ImageSizeMode.Squeeze;
        picture.UseImageResolution = false;
        return picture;
    }

    private DevExpress.XtraReports.UI.XRLine CreateHeaderXRLine(XtraReport report)
    {
        DevExpress.XtraReports.UI.XRLine line = new DevExpress.XtraReports.UI.XRLine();
        line.ForeColor = Color.Gray;
        line.LineWidth = 0.5f;
        line.LineStyle = DevExpress.Drawing.DXDashStyle.Solid;
        line.SizeF = new SizeF(PageWidth, 0.5f);
        // At y = 85 the rule sits just below the logo, whose box ends at 10 + 70 = 80.
        line.LocationF = new PointF(3, 85);
        line.LineDirection = DevExpress.XtraReports.UI.LineDirection.Horizontal;
        return line;
    }
}
